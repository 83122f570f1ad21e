/*
 * Holds one simulator program as stored in a project: its id, type, name and revision, its
 * operands and operators, the validation result and messages, its token and RPN forms, the encoded
 * instructions, the function output parameters and four record byte lists.
 */
using Ralsanix.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Xaml;


namespace Ralsanix.Common.SimuResource
{
    public class Program
    {
        public byte Id { get; set; }
        public  ProgramType Type { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string RevisisonNo { get; set; }
        public List<VariableEntry> ProgramOperands { get; set; }
        public List<OperatorModel> ProgramOperators { get; set; }

        public bool IsValid { get; set; }
        public List<string> ErrorMessage { get; set; }

        public List<ProgramToken> Tokens { get; set; }
        public string TokenRegexPattern { get; set; }

        public List<ArrayList> RPNExpressionList { get; set; }

        public List<Instructions> Instructions { get; set; }

        public List<Parameter> FunctionOutParams { get; set; }

        public List<byte> FunctionRecordBytes { get; set; }
        public List<byte> UVarRecordBytes { get; set; }
        public List<byte> FileDescriptionRecordBytes { get; set; }
        public List<byte> FileRecordBytes { get; set; }

        /// <summary>
        /// The WPF FlowDocument is left out of JSON, so of the two document members only
        /// DocumentString is written.
        /// </summary>
        [JsonIgnore]
        public FlowDocument Document { get; set; }
        public string DocumentString { get; set; }
    }
}
