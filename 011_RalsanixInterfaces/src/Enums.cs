namespace Ralsanix.Interfaces
{
    /// <summary>
    /// Data type of a simulator variable. Each spelling the parts use is an alias of the member
    /// with the same meaning (the member holding the number is the canonical spelling).
    /// With more than 32 names, ToString/Enum.GetName find a name by binary search over the
    /// names sorted by value (declaration order kept within a value), so inside each group the
    /// canonical spelling stands where that search lands; re-check after adding a name.
    /// </summary>
    public enum VarDataType
    {
        Boolean = BOOL,
        boolean = BOOL,
        BOOLEAN = BOOL,
        VART_BOOL = BOOL,
        BOOL = 0,

        SInt = SINT,
        sint = SINT,
        INT8 = SINT,
        VART_INT8 = SINT,
        SINT = 1,
        SBYTE = SINT,

        USInt = USINT,
        usint = USINT,
        UINT8 = USINT,
        USINT = 2,
        VART_UINT8 = USINT,

        Byte = BYTE,
        BYTE = 3,
        byte_ = BYTE,
        VART_BYTE = BYTE,

        INT = 4,
        Int = INT,
        int_ = INT,
        INT16 = INT,
        VART_INT16 = INT,
        SHORT = INT,
        Integer = INT,

        UInt = UINT,
        uint_ = UINT,
        UINT16 = UINT,
        VART_UINT16 = UINT,
        UINT = 5,
        USHORT = UINT,

        Word = WORD,
        word = WORD,
        VART_WORD = WORD,
        WORD = 6,

        DInt = DINT,
        dint = DINT,
        DINT = 7,
        INT32 = DINT,
        VART_INT32 = DINT,

        UDINT = 8,
        UDInt = UDINT,
        udint = UDINT,
        UINT32 = UDINT,
        uint32 = UDINT,
        VART_UINT32 = UDINT,

        DWord = DWORD,
        DWORD = 9,
        dword = DWORD,
        VART_DWORD = DWORD,

        TIME = 10,
        Time = TIME,
        time = TIME,

        REAL = 11,
        real = REAL,

        LREAL = 12,
        lreal = LREAL,

        string_ = STRING,
        STRING = 13,

        Function = FB,
        VART_FUNCTION = FB,
        FB = 14,
        STRUCT = FB,
        Coil = FB,

        VART_UNKNOWN = UNKNOWN,
        UNDEFINED = UNKNOWN,
        UNKNOWN = 15,
        Undefined = UNKNOWN,
        NONE = UNKNOWN,

        ANY = 16,
        Constant = ANY,

        AssignmentConstant = 17,
        CHAR = 18,
        WCHAR = 19,
        ULONG = 20,
        CharArray = 21,
        CRC16 = 22,
        CRC32 = 23,
        ChecksumCRC = 24,
        ChecksumXOR = 25,
        EX_UINT12 = 26,
        EX_UINT16 = 27,
        USER_DEFINED = 28
    }

    /// <summary>
    /// Class of a simulator variable (system input/output, user variable, function block ...).
    /// </summary>
    public enum VarClass
    {
        SVAR_IN = 0,
        SINPUT = SVAR_IN,
        SysInput = SVAR_IN,
        Input = SVAR_IN,
        input = SVAR_IN,
        // The watch grid (SimulatorView.7) sends it with fSvar true, as Simulate.SetVariableOutput
        // sends the system inputs.
        SIMULATION_OUTPUT = SVAR_IN,

        SVAR_OUT = 1,
        SOUTPUT = SVAR_OUT,
        SysOutput = SVAR_OUT,
        Output = SVAR_OUT,
        output = SVAR_OUT,

        UVAR = 2,
        LOCALVAR = UVAR,
        uservariable = UVAR,
        Variable = UVAR,
        Discrete = UVAR,
        System = UVAR,
        // The watch grid sends it with fSvar false, as Simulate reads the user variables.
        SIMULATION_INPUT = UVAR,

        FUNCTION = 3,
        Function = FUNCTION,
        function = FUNCTION,
        FunctionBlockInstance = FUNCTION,

        Constant = 4,
        Global = 5,
        NonSubscripted = 6,
        Transmit = 7,
        Receive = 8,
        BlockReturnType = 11
    }

    /// <summary>
    /// Access a user has to a system variable.
    /// </summary>
    public enum SvarAccessType
    {
        ReadWrite = 0,
        ReadDenied = 1
    }

    /// <summary>
    /// Operator type; list spellings (operator data file) first, operator-class spellings as aliases.
    /// </summary>
    public enum OperatorType
    {
        None = 0,
        AssignmentOperator = 1,
        BitfieldOperator = 2,

        ComparisonOperator = 3,
        COMPARISON = ComparisonOperator,

        BooleanOperator = 4,
        LOGICAL = BooleanOperator,

        HomogeneousFunction = 5,
        SHIFTANDROTATE = HomogeneousFunction,

        HomogeneousOperator = 6,

        SingleArgumentNonBoolFunction = 7,
        CONVERSION = SingleArgumentNonBoolFunction,

        FUNCTION = 8,
        CONDITIONAL = FUNCTION
    }

    /// <summary>
    /// Category of an operand in an expression.
    /// </summary>
    public enum OperandCategory
    {
        Operand = 0,

        Variable = 1,
        Argument = 3,

        Constant = 2
    }

    /// <summary>
    /// Device type reported with the totalizer data.
    /// </summary>
    public enum DeviceType
    {
        NONE = 0
    }
}
