/*
 * Holds one validation outcome: a validity flag plus error, result and simulation-log message
 * lists, any of which may be null.
 */
using System.Collections.Generic;

namespace Ralsanix.Validator
{
    public class ValidationResult
    {
        public bool Isvalid { get; set; }
        public List<string> ErrorMessages { get; set; }
        public List<string> ResultMessage { get; set; }
        public List<string> SimulateLogMessage { get; set; }
    }
}
