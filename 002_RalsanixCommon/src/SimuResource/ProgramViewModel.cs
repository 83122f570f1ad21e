/*
 * Leaf tree node that wraps one Program under its group node. ProgramName and ProgramId are read
 * from the Program on each access, so they follow later edits to it.
 */
using Ralsanix.Common.Infrastructure;

namespace Ralsanix.Common.SimuResource
{
    public class ProgramViewModel : TreeViewItemViewModel
    { 
        public ProgramViewModel(Program prog, ProgramGroupViewModel progGroup)
            : base(progGroup)
        {
            ProgramObject = prog;
        }

        public Program ProgramObject
        {
            get;
        }
        
        public string ProgramName
        {
            get
            {
                return ProgramObject.Name;

            }
        }

        public byte ProgramId
        {
            get
            {
                return ProgramObject.Id;

            }
        }
    }

}
