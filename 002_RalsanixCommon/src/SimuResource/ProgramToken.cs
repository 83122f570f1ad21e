/*
 * Holds the name of one token in a program's token list.
 */
namespace Ralsanix.Common.SimuResource
{
    public class ProgramToken
    {
        public string Name { get; set; }
    }

}
