/*
 * Evaluates expression operations over tagged values: an operand pairs a name, a boxed value and
 * an internal VarDataType tag, and each operation switches on the left operand's tag, or for the
 * logical operators on an operand's class, to pick the .NET type it works in. No operation changes
 * this operand's value; each returns a new BoolOperand or IntOperand named by the result's text.
 * When an operation rejects its input it sets Isvalid false, appends a message from the
 * ValidatorResource table and returns null, except the numeric ANY_TO_ conversions, which always
 * return an operand. Nothing here resets Isvalid to true, so one ValidationResult gathers errors
 * across many calls.
 */
using System;
using System.Reflection;
using System.Resources;
using Ralsanix.Interfaces;

namespace Ralsanix.Validator.Operands
{
    /// <summary>
    /// One base implements all five operation interfaces. Binary operations receive the rhs as
    /// IOperand and cast it back to Operand to read its Value, so the rhs must be an Operand
    /// instance: AssignTo reports any other type as invalid, while the other operations let the
    /// InvalidCastException reach the caller.
    /// </summary>
    public abstract class Operand : IOperand, IConversionTypeOperations, IAssignmentOperations, ILogicalOperations, IComparisonOperations, IConditionalTypeOperations
    {
        /// <summary>
        /// Variable value holder
        /// </summary>
        protected object m_VarValue;

        /// <summary>
        /// Name also serves as display text. ToString returns it, and operands built by the
        /// operations below get their result's text as name, such as "True" or "12".
        /// </summary>
        public string Name
        {
            get { return m_szVarName; }
            set { m_szVarName = value; }
        }
        /// <summary>
        /// Starts as an empty string, but both constructors overwrite it with the caller's argument
        /// as given, null included.
        /// </summary>
        protected string m_szVarName = "";

        /// <summary>
        /// Each instance creates its own ResourceManager over the ValidatorResource table of this
        /// assembly. It is read only when an operation reports an error, to fetch the format string
        /// and, for assignment, comparison and conditional operators, the operator's display name.
        /// </summary>
        protected ResourceManager mResourceManager = new ResourceManager("Ralsanix.Validator.Resources.ValidatorResource", Assembly.GetExecutingAssembly());

        /// <summary>
        /// Stores the value boxed exactly as given. Neither constructor sets OperandType, so
        /// callers set the tag through an object initializer, as the operations here do for their
        /// results.
        /// </summary>
        public Operand(string szVarName,object varValue)
        {
            m_szVarName = szVarName;
            m_VarValue = varValue;
        }
        /// <summary>
        /// Leaves the value null. Convert-based operations then read it as 0 or false, while the
        /// unboxing casts in the numeric ANY_TO_ conversions throw, which sends them to their 0
        /// fallback.
        /// </summary>
        public Operand(string szVarName)
        {
            m_szVarName = szVarName;           
        }

        /// <summary>
        /// Returns only the name, not the value. Result operands still print as their value because
        /// the operations name them by their value's text.
        /// </summary>
        public override string ToString()
        {
            return m_szVarName;
        }
        #region "overriden"
        /// <summary>
        /// accessor to get the varibale value
        /// </summary>
        public  object Value
        {
            // The raw boxed object is returned with no checks, and its runtime type is not tied to
            // OperandType. The code below handles this in two ways: Convert calls accept any
            // convertible type, while the casts in the numeric ANY_TO_ methods need an exact type
            // match.
            get { return m_VarValue; }
            set { m_VarValue = value; }
        }
        
 
        /// <summary>
        /// to get variable's data type
        /// </summary>
        internal VarDataType OperandType { get; set; }

        /// <summary>
        /// to get variable's category
        /// </summary>
        internal OperandCategory Category { get; set; }
        #endregion overriden

        #region Implementation Of IConversionTypeOperations

        /// <summary>
        /// Converts the supplied operand into Boolean
        /// </summary>
        /// <param name="validationResult"></param>
        /// <returns></returns>
        public IOperand ANY_TO_BOOL(ref ValidationResult validationResult)
        {
            try
            {
                // Convert.ToBoolean treats any non-zero number as true and parses strings such as
                // "true" or "False". A null value gives false, while other text or a
                // non-convertible object throws and is reported below.
                var convertedValue = Convert.ToBoolean(Value);
                // The result is named "True" or "False" and tagged VART_BOOL whatever this
                // operand's tag was.
                return new BoolOperand(convertedValue.ToString(), convertedValue)
                {
                    OperandType = VarDataType.VART_BOOL
                };
            }
            catch (Exception)
            {
                // Only this conversion reports failure. The numeric ANY_TO_ methods below leave
                // validationResult untouched.
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_ARGUMENT_INVALID"), "ANY_TO_BOOL"));               
            }
            // This line is reached only through the catch, so a null return here always comes with
            // Isvalid false and one added message.
            return null;
        }
        /// <summary>
        /// Converts the supplied operand into Byte
        /// </summary>
        /// <param name="validationResult"></param>
        /// <returns></returns>
        public IOperand ANY_TO_USINT(ref ValidationResult validationResult)
        {
            // Starts as a boxed Int32 0. The method returns this value when the tag matches no
            // case or when the cast throws.
            object result = 0;
            try
            {
                // Each case unboxes Value with the exact .NET type the tag names, so a VART_INT16
                // tag over a boxed Int32 throws InvalidCastException, and the empty catch keeps
                // the 0 above. The mask keeps the low 8 bits: INT16 -300 (0xFED4) gives 212
                // (0xD4), and INT32 256 gives 0.
                switch (OperandType)
                {
                    case VarDataType.VART_BOOL:
                        // True maps to 1 and false to 0. Every numeric conversion below uses the
                        // same mapping.
                        result = (Byte)((((bool)Value) ? 1 : 0) & (0xFF)); 
                        break;
                    case VarDataType.VART_INT8:
                        // The SByte is sign-extended to int before masking, so -1 becomes 255.
                        result = (Byte)((SByte)Value & (0xFF));
                        break;
                    case VarDataType.VART_INT16:
                        result = (Byte)((Int16)Value & (0xFF));
                        break;
                    case VarDataType.VART_INT32:
                        result = (Byte)((Int32)Value & (0xFF));
                        break;
                    case VarDataType.VART_UINT8:
                    case VarDataType.VART_BYTE:
                        result = (Byte)((Byte)Value & (0xFF));
                        break;
                    case VarDataType.VART_UINT16:
                    case VarDataType.VART_WORD:
                        result = (Byte)((UInt16)Value & (0xFF));
                        break;
                    case VarDataType.VART_UINT32:
                    case VarDataType.VART_DWORD:
                        result = (Byte)((UInt32)Value & (0xFF));
                        break;
                    default:
                        break;
                }
            }
            catch (Exception )
            {
            }
            // The result is tagged VART_UINT8 on every path, including the fallback, where the
            // held value is the Int32 0 rather than a Byte.
            return new IntOperand(result.ToString(), result) { OperandType = VarDataType.VART_UINT8 };

        }
        /// <summary>
        /// Converts the supplied operand into UInt16
        /// </summary>
        /// <param name="validationResult"></param>
        /// <returns></returns>
        public IOperand ANY_TO_UINT(ref ValidationResult validationResult)
        {
            object result = 0;
            try
            {
                // Masking with 0xFFFF keeps the low 16 bits of the sign-extended value. INT8 -1
                // becomes 65535, and INT32 70000 (0x11170) becomes 4464 (0x1170).
                switch (OperandType)
                {
                    case VarDataType.VART_BOOL:
                        result = (UInt16)((((bool)Value) ? 1 : 0) & (0xFFFF));    
                        break;
                    case VarDataType.VART_INT8:
                        result = (UInt16)((SByte)Value & (0xFFFF));
                        break;
                    case VarDataType.VART_INT16:
                        result = (UInt16)((Int16)Value & (0xFFFF));
                        break;
                    case VarDataType.VART_INT32:
                        result = (UInt16)((Int32)Value & (0xFFFF));
                        break;
                    case VarDataType.VART_UINT8:
                    case VarDataType.VART_BYTE:
                        result = (UInt16)((Byte)Value & (0xFFFF));
                        break;
                    case VarDataType.VART_UINT16:
                    case VarDataType.VART_WORD:
                        result = (UInt16)((UInt16)Value & (0xFFFF));
                        break;
                    case VarDataType.VART_UINT32:
                    case VarDataType.VART_DWORD:
                        result = (UInt16)((UInt32)Value & (0xFFFF));
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
            }
            // As in ANY_TO_USINT, the fallback 0 stays a boxed Int32 under the VART_UINT16 tag.
            return new IntOperand(result.ToString(), result) { OperandType = VarDataType.VART_UINT16 };
        }
        /// <summary>
        /// Converts the supplied operand into UInt32
        /// </summary>
        /// <param name="validationResult"></param>
        /// <returns></returns>
        public IOperand ANY_TO_UDINT(ref ValidationResult validationResult)
        {
            object result = 0;
            try
            {
                // 0xFFFFFFFF is a uint literal, so C# widens a signed operand and the mask to long
                // before the AND. INT8 -1 becomes 4294967295 as a long, and the cast keeps that
                // value as a UInt32.
                switch (OperandType)
                {
                    case VarDataType.VART_BOOL:
                        // Here the cast binds only to the 1 or 0, and the uint AND already yields
                        // a UInt32.
                        result = (UInt32)(((bool)Value) ? 1 : 0) & (0xFFFFFFFF); 
                        break;
                    case VarDataType.VART_INT8:
                        result = (UInt32)((SByte)Value & (0xFFFFFFFF));
                        break;
                    case VarDataType.VART_INT16:
                        result = (UInt32)((Int16)Value & (0xFFFFFFFF));
                        break;
                    case VarDataType.VART_INT32:
                        result = (UInt32)((Int32)Value & (0xFFFFFFFF));
                        break;
                    case VarDataType.VART_UINT8:
                    case VarDataType.VART_BYTE:
                        // Byte, UInt16 and UInt32 ANDed with a uint give a uint, so these three
                        // cases box a UInt32 without an explicit cast.
                        result = ((Byte)Value & (0xFFFFFFFF));
                        break;
                    case VarDataType.VART_UINT16:
                    case VarDataType.VART_WORD:
                        result = ((UInt16)Value & (0xFFFFFFFF));
                        break;
                    case VarDataType.VART_UINT32:
                    case VarDataType.VART_DWORD:
                        result = ((UInt32)Value & (0xFFFFFFFF));
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
            }
            return new IntOperand(result.ToString(), result) { OperandType = VarDataType.VART_UINT32 };
        }
        /// <summary>
        /// Converts the supplied operand into SInt8
        /// </summary>
        /// <param name="validationResult"></param>
        /// <returns></returns>
        public IOperand ANY_TO_SINT(ref ValidationResult validationResult)
        {
            object result = 0;
            try
            {
                // The mask yields 0 to 255, and the SByte cast reinterprets that as signed. With
                // the default unchecked arithmetic, UINT8 200 becomes -56 and INT16 -1 stays -1.
                // Under checked arithmetic, any masked value above 127 would throw and leave
                // result at 0.
                switch (OperandType)
                {
                    case VarDataType.VART_BOOL:
                       result = (SByte)((((bool)Value) ? 1 : 0) & (0xFF)); 
                        break;
                    case VarDataType.VART_INT8:
                        result = (SByte)((SByte)Value & (0xFF));
                        break;
                    case VarDataType.VART_INT16:
                        result = (SByte)((Int16)Value & (0xFF));
                        break;
                    case VarDataType.VART_INT32:
                        result = (SByte)((Int32)Value & (0xFF));
                        break;
                    case VarDataType.VART_UINT8:
                    case VarDataType.VART_BYTE:
                        result = (SByte)((Byte)Value & (0xFF));
                        break;
                    case VarDataType.VART_UINT16:
                    case VarDataType.VART_WORD:
                        result = (SByte)((UInt16)Value & (0xFF));
                        break;
                    case VarDataType.VART_UINT32:
                    case VarDataType.VART_DWORD:
                        result = (SByte)((UInt32)Value & (0xFF));
                        break;
                    default:
                        break;
                }
            }
            catch (Exception )
            {
            }
            return new IntOperand(result.ToString(), result) { OperandType = VarDataType.VART_INT8 };
        }

        /// <summary>
        /// Converts the supplied operand into SInt16
        /// </summary>
        /// <param name="validationResult"></param>
        /// <returns></returns>
        public IOperand ANY_TO_INT(ref ValidationResult validationResult)
        {
            object result = 0;
            try
            {
                // The low 16 bits are reinterpreted as signed, again relying on unchecked casts:
                // INT32 40000 gives -25536 and UINT16 65535 gives -1.
                switch (OperandType)
                {
                    case VarDataType.VART_BOOL:
                        result = (Int16)((((bool)Value) ? 1 : 0) & (0xFFFF));
                        break;
                    case VarDataType.VART_INT8:
                        result = (Int16)((SByte)Value & (0xFFFF));
                        break;
                    case VarDataType.VART_INT16:
                        result = (Int16)((Int16)Value & (0xFFFF));
                        break;
                    case VarDataType.VART_INT32:
                        result = (Int16)((Int32)Value & (0xFFFF));
                        break;
                    case VarDataType.VART_UINT8:
                    case VarDataType.VART_BYTE:
                        result = (Int16)((Byte)Value & (0xFFFF));
                        break;
                    case VarDataType.VART_UINT16:
                    case VarDataType.VART_WORD:
                        result = (Int16)((UInt16)Value & (0xFFFF));
                        break;
                    case VarDataType.VART_UINT32:
                    case VarDataType.VART_DWORD:
                        result = (Int16)((UInt32)Value & (0xFFFF));
                        break;
                    default:
                        break;
                }
            }
            catch (Exception )
            {
            }
            return new IntOperand(result.ToString(), result) { OperandType = VarDataType.VART_INT16 };
        }

        /// <summary>
        /// Converts the supplied operand into SInt32
        /// </summary>
        /// <param name="validationResult"></param>
        /// <returns></returns>
        public IOperand ANY_TO_DINT(ref ValidationResult validationResult)
        {
            object result = 0;
            try
            {
                // Against the uint mask, signed inputs widen to long and unsigned ones stay uint.
                // The Int32 cast then keeps the low 32 bits, so INT32 -1 round-trips to -1 and
                // UINT32 3000000000 becomes -1294967296.
                switch (OperandType)
                {
                    case VarDataType.VART_BOOL:
                        result = (Int32)((((bool)Value) ? 1 : 0) & (0xFFFFFFFF));
                        break;
                    case VarDataType.VART_INT8:
                        result = (Int32)((SByte)Value & (0xFFFFFFFF));
                        break;
                    case VarDataType.VART_INT16:
                        result = (Int32)((Int16)Value & (0xFFFFFFFF));
                        break;
                    case VarDataType.VART_INT32:
                        result = (Int32)((Int32)Value & (0xFFFFFFFF));
                        break;
                    case VarDataType.VART_UINT8:
                    case VarDataType.VART_BYTE:
                        result = (Int32)((Byte)Value & (0xFFFFFFFF));
                        break;
                    case VarDataType.VART_UINT16:
                    case VarDataType.VART_WORD:
                        result = (Int32)((UInt16)Value & (0xFFFFFFFF));
                        break;
                    case VarDataType.VART_UINT32:
                    case VarDataType.VART_DWORD:
                        result = (Int32)((UInt32)Value & (0xFFFFFFFF));
                        break;
                    default:
                        break;
                }
            }
            catch (Exception )
            {
            }
            return new IntOperand(result.ToString(), result) { OperandType = VarDataType.VART_INT32 };
        }


        #endregion
        #region Implementation Of IAssignmentOperations
        /// <summary>
        ///  Assigns the rhs operand values to the current Operand
        /// </summary>
        /// <param name="rhs"></param>
        /// <param name="validationResult"></param>
        /// <returns></returns>
        public IOperand AssignTo(IOperand rhs, ref ValidationResult validationResult)
        {
            // The try covers everything that can fail: the cast of rhs to Operand, a null rhs, and
            // Convert overflow or format errors. Any exception, and any tag without a case, ends
            // at the shared error report after the catch.
            try
            {
                object result = null;
                // The switch converts rhs.Value to the type this operand's tag names, so the check
                // proves the target can hold the assigned value.
                switch (OperandType)
                {                    
                    case VarDataType.VART_BOOL:
                        // A null rhs value converts to false here and to 0 in the numeric cases,
                        // so it passes the check.
                        result = Convert.ToBoolean(((Operand)rhs).Value);
                        break;
                    case VarDataType.VART_INT8:
                        // Convert range-checks instead of wrapping. Assigning 300 to a VART_INT8
                        // target throws OverflowException and is reported as an invalid
                        // assignment. A string rhs such as "42" is parsed.
                        result = Convert.ToSByte(((Operand)rhs).Value);
                        break;
                    case VarDataType.VART_INT16:
                        result = Convert.ToInt16(((Operand)rhs).Value);
                        break;
                    case VarDataType.VART_INT32:
                        result = Convert.ToInt32(((Operand)rhs).Value);
                        break;
                    case VarDataType.VART_UINT8:
                    case VarDataType.VART_BYTE:
                        result = Convert.ToByte(((Operand)rhs).Value);
                        break;
                    case VarDataType.VART_UINT16:
                    case VarDataType.VART_WORD:
                        result = Convert.ToUInt16(((Operand)rhs).Value);
                        break;
                    case VarDataType.VART_UINT32:
                    case VarDataType.VART_DWORD:
                        result = Convert.ToUInt32(((Operand)rhs).Value);
                        break;
                    default:
                        break;
                }
                // result stays null only for a tag outside the cases above, which then falls
                // through to the error report.
                if (result != null)
                {
                    // The returned operand carries the target's tag and the converted value. This
                    // operand's own Value is left as it was, so the caller must use the return
                    // value. The result is an IntOperand even for a VART_BOOL target.
                    var intOperand = new IntOperand(result.ToString(), result) {OperandType = OperandType};
                    //Set the rhs Operand-type to VART_UNKNOWN
                    ((Operand)rhs).OperandType = VarDataType.VART_UNKNOWN;
                    // The rhs tag is now VART_UNKNOWN. If that same instance is later used as the
                    // left operand of a tag-switched operation here, it lands in a default case
                    // and is reported invalid.
                    return intOperand;//Return the LHS operand                    
                }
            }
            catch (Exception)
            {
            }

            // Every failed assignment adds the same message, so the text does not distinguish an
            // overflow from a cast failure or an unhandled tag.
            validationResult.Isvalid = false;
            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_ARGUMENT_INVALID"), (mResourceManager.GetString("OPERATOR_ASSIGNMENT") + "(:=)")));                      
            return null;
        }
        #endregion
        #region Implementation Of ILogicalOperations
        /// <summary>
        /// Apply Logical AND operation on two operands
        /// </summary>
        /// <param name="rhs"></param>
        /// <param name="validationResult"></param>
        /// <returns></returns>
        public IOperand AND(IOperand rhs, ref ValidationResult validationResult)
        {
            // The branch depends on the runtime class of rhs, not on either tag. A BoolOperand rhs
            // gives logical AND, an IntOperand rhs gives bitwise AND, and any other rhs is
            // reported invalid.
            if (rhs is BoolOperand)
            {
                // Both sides go through Convert.ToBoolean, so a non-zero number counts as true.
                // Because && short-circuits, a false left value means the rhs value is never
                // converted and cannot throw. The result keeps this operand's tag, which need not
                // be VART_BOOL.
                object result = (Convert.ToBoolean( Value) && Convert.ToBoolean( ((Operand)rhs).Value));
                return new BoolOperand(result.ToString(), result) { OperandType = OperandType};
            }
            if (rhs is IntOperand)
            {
                object result = null;
                // The left tag sets the width, and both values are converted to it. There is no
                // try block, so a value outside that range, such as 200 under VART_INT8, raises
                // OverflowException to the caller instead of a validation error. A VART_BOOL left
                // tag has no case here and is reported invalid.
                switch (OperandType)
                {
                    case VarDataType.VART_INT8:
                        // C# applies & to ints, so the narrow cases cast back to their type. Under
                        // VART_INT8, 15 & 60 gives 12.
                        result = (SByte)(Convert.ToSByte(Value) & Convert.ToSByte( ((Operand)rhs).Value));
                        break;
                    case VarDataType.VART_INT16:
                        result = (Int16)(Convert.ToInt16(Value) & Convert.ToInt16(((Operand)rhs).Value));
                        break;
                    case VarDataType.VART_INT32:
                        result = (Convert.ToInt32(Value) & Convert.ToInt32(((Operand)rhs).Value));
                        break;
                    case VarDataType.VART_UINT8:
                    case VarDataType.VART_BYTE:
                        result = (Byte)(Convert.ToByte(Value) & Convert.ToByte( ((Operand)rhs).Value));
                        break;
                    case VarDataType.VART_UINT16:
                    case VarDataType.VART_WORD:
                        result = (UInt16)(Convert.ToUInt16(Value) & Convert.ToUInt16(((Operand)rhs).Value));
                        break;
                    case VarDataType.VART_UINT32:
                    case VarDataType.VART_DWORD:
                        result = (Convert.ToUInt32(Value) & Convert.ToUInt32(((Operand)rhs).Value));
                        break;
                    default:
                        break;
                }
                if (result != null)
                {
                    return new IntOperand(result.ToString(), result) { OperandType = OperandType };
                }
            }
            // Reached for an rhs of another class or an unhandled left tag. The operator name is
            // the literal "AND", not a resource entry.
            validationResult.Isvalid = false;
            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_ARGUMENT_INVALID"), "AND"));                       
            return null;
        }

        /// <summary>
        /// Apply Logical OR operation on two operands
        /// </summary>
        /// <param name="rhs"></param>
        /// <param name="validationResult"></param>
        /// <returns></returns>
        public IOperand OR(IOperand rhs, ref ValidationResult validationResult)
        {
            // Dispatch matches AND: the class of rhs chooses logical or bitwise OR, the left tag
            // sets the width, and out-of-range values throw to the caller.
            if (rhs is BoolOperand)
            {
                // || short-circuits, so when the left value converts to true, the rhs value is
                // never converted.
                object result =(Convert.ToBoolean( Value )|| Convert.ToBoolean(((Operand)rhs).Value));
                return new BoolOperand(result.ToString(), result) { OperandType = OperandType };
            }
            if (rhs is IntOperand)
            {
                object result = null;
                switch (OperandType)
                {
                    case VarDataType.VART_INT8:
                        // Under VART_INT8, 12 | 3 gives 15, cast back from the int the operator
                        // produces.
                        result = (SByte)(Convert.ToSByte(Value) | Convert.ToSByte(((Operand)rhs).Value));
                        break;
                    case VarDataType.VART_INT16:
                        result = (Int16)(Convert.ToInt16(Value) | Convert.ToInt16(((Operand)rhs).Value));
                        break;
                    case VarDataType.VART_INT32:
                        result = (Convert.ToInt32(Value) | Convert.ToInt32(((Operand)rhs).Value));
                        break;
                    case VarDataType.VART_UINT8:
                    case VarDataType.VART_BYTE:
                        // Under VART_BYTE, 0x80 | 0x01 gives 0x81, which is 129.
                        result = (Byte)(Convert.ToByte(Value) | Convert.ToByte(((Operand)rhs).Value));
                        break;
                    case VarDataType.VART_UINT16:
                    case VarDataType.VART_WORD:
                        result = (UInt16)(Convert.ToUInt16(Value) | Convert.ToUInt16(((Operand)rhs).Value));
                        break;
                    case VarDataType.VART_UINT32:
                    case VarDataType.VART_DWORD:
                        result = (Convert.ToUInt32(Value) | Convert.ToUInt32(((Operand)rhs).Value));
                        break;
                    default:
                        break;
                }
                if (result != null)
                {
                    return new IntOperand(result.ToString(), result) { OperandType = OperandType };
                }
            }
            // As in AND, an rhs of another class or an unhandled left tag ends here with a literal
            // operator name.
            validationResult.Isvalid = false;
            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_ARGUMENT_INVALID"), "OR"));                       
            return null;
        }

        /// <summary>
        /// Apply Logical XOR operation on two operands
        /// </summary>
        /// <param name="rhs"></param>
        /// <param name="validationResult"></param>
        /// <returns></returns>
        public IOperand XOR(IOperand rhs, ref ValidationResult validationResult)
        {
            // Dispatch matches AND and OR. In the bool case, ^ always converts both sides, unlike
            // && and ||.
            if (rhs is BoolOperand)
            {
                object result = (Convert.ToBoolean(Value) ^ Convert.ToBoolean(((Operand)rhs).Value));
                return new BoolOperand(result.ToString(), result) { OperandType = OperandType };
            }
            if (rhs is IntOperand)
            {
                object result = null;
                switch (OperandType)
                {
                    case VarDataType.VART_INT8:
                        // Under VART_INT8, 5 ^ 3 gives 6, and the int produced by ^ is cast back
                        // to SByte.
                        result = (SByte)(Convert.ToSByte(Value) ^ Convert.ToSByte(((Operand)rhs).Value));
                        break;
                    case VarDataType.VART_INT16:
                        result = (Int16)(Convert.ToInt16(Value) ^ Convert.ToInt16(((Operand)rhs).Value));
                        break;
                    case VarDataType.VART_INT32:
                        result = (Convert.ToInt32(Value) ^ Convert.ToInt32(((Operand)rhs).Value));
                        break;
                    case VarDataType.VART_UINT8:
                    case VarDataType.VART_BYTE:
                        result = (Byte)(Convert.ToByte(Value) ^ Convert.ToByte(((Operand)rhs).Value));
                        break;
                    case VarDataType.VART_UINT16:
                    case VarDataType.VART_WORD:
                        result = (UInt16)(Convert.ToUInt16(Value) ^ Convert.ToUInt16(((Operand)rhs).Value));
                        break;
                    case VarDataType.VART_UINT32:
                    case VarDataType.VART_DWORD:
                        // ^ on two UInt32 values already yields a uint, so no cast is needed, the
                        // same as with two Int32 values in the INT32 case.
                        result = (Convert.ToUInt32(Value) ^ Convert.ToUInt32(((Operand)rhs).Value));
                        break;
                    default:
                        break;
                }
                if (result != null)
                {
                    return new IntOperand(result.ToString(), result) { OperandType = OperandType };
                }
            }
            validationResult.Isvalid = false;
            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_ARGUMENT_INVALID"), "XOR"));                      
            return null;
        }

        /// <summary>
        /// Apply Logical NOT operation on the operand
        /// </summary>
        /// <param name="rhs"></param>
        /// <param name="validationResult"></param>
        /// <returns></returns>
        public IOperand NOT(IOperand rhs, ref ValidationResult validationResult)
        {
            // NOT is unary: the rhs parameter is never read. The branch depends on the class of
            // this operand, not on the class of rhs as in the binary operators.
            if (this is BoolOperand)
            {
                // Convert.ToBoolean also accepts a numeric value held by a BoolOperand, so a value
                // of 0 negates to true.
                object result = !Convert.ToBoolean(Value);
                return new BoolOperand(result.ToString(), result) { OperandType = OperandType };
            }
            if (this is IntOperand)
            {
                object result = null;
                // ~ works on int, so narrow types are complemented after promotion and cast back.
                // INT8 5 gives -6, and BYTE 15 (0x0F) gives the int -16, which truncates to 240
                // (0xF0). There is no try block, so an out-of-range value throws to the caller.
                switch (OperandType)
                {
                    case VarDataType.VART_INT8:
                        result = (SByte)(~Convert.ToSByte(Value));
                        break;
                    case VarDataType.VART_INT16:
                        result = (Int16)(~Convert.ToInt16(Value));
                        break;
                    case VarDataType.VART_INT32:
                        // Int32 and UInt32 have their own ~ operators, so these cases need no
                        // cast. UINT32 0 gives 4294967295.
                        result = ~Convert.ToInt32(Value);
                        break;
                    case VarDataType.VART_UINT8:
                    case VarDataType.VART_BYTE:
                        result = (Byte)(~Convert.ToByte(Value));
                        break;
                    case VarDataType.VART_UINT16:
                    case VarDataType.VART_WORD:
                        result = (UInt16)(~Convert.ToUInt16(Value));
                        break;
                    case VarDataType.VART_UINT32:
                    case VarDataType.VART_DWORD:
                        result = ~Convert.ToUInt32(Value);
                        break;
                    default:
                        break;
                }
                if (result != null)
                {
                    return new IntOperand(result.ToString(), result) { OperandType = OperandType };
                }
            }
            // Reached for a left operand of another class or an unhandled tag.
            validationResult.Isvalid = false;
            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_ARGUMENT_INVALID"), "NOT"));                       
            return null;
        }
        #endregion ILogicalOperations
        #region "Implementation of IComparisonOperations"
        /// <summary>
        /// Apply "EQUAL TO" ('=') operation on two operands
        /// </summary>
        /// <param name="rhs"></param>
        /// <param name="validationResult"></param>
        /// <returns></returns>
        public IOperand EqualTo(IOperand rhs,ref ValidationResult validationResult)
        {
            object result = null;
            // Both values are converted to the type the left tag names, so equality is numeric
            // rather than by boxed type. A VART_INT16 left value 5 equals an rhs holding an Int32
            // 5 or the string "5". The rhs tag is never consulted, and an out-of-range value
            // throws OverflowException to the caller because there is no try block.
            switch (OperandType)
            {
                case VarDataType.VART_BOOL:
                    // Only the equality operators accept a VART_BOOL left tag; the ordering
                    // comparisons below have no bool case.
                    result = (Convert.ToBoolean(Value) == Convert.ToBoolean(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_INT8:
                    result = (Convert.ToSByte(Value) == Convert.ToSByte(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_INT16:
                    result = (Convert.ToInt16(Value) == Convert.ToInt16(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_INT32:
                    result = (Convert.ToInt32(Value) == Convert.ToInt32(((Operand)rhs).Value));                    
                    break;
                case VarDataType.VART_UINT8:
                case VarDataType.VART_BYTE:
                    result = (Convert.ToByte(Value) == Convert.ToByte(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_UINT16:
                case VarDataType.VART_WORD:
                    result = (Convert.ToUInt16(Value) == Convert.ToUInt16(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_UINT32:
                case VarDataType.VART_DWORD:
                    result = (Convert.ToUInt32(Value) == Convert.ToUInt32(((Operand)rhs).Value));
                    break;
                default:
                    break;
            }
            if (result != null)
            {
                // Comparison results are always tagged VART_BOOL, unlike the logical operators,
                // which keep the left tag.
                return new BoolOperand(result.ToString(), result) { OperandType = VarDataType.VART_BOOL};
            }
            // An unhandled left tag, such as VART_FUNCTION or VART_UNKNOWN, ends here.
            validationResult.Isvalid = false;
            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_ARGUMENT_INVALID"), mResourceManager.GetString("OPERATOR_EQUALTO")));                       
            return null;
        }

        /// <summary>
        /// Apply "NOT EQUAL TO" ('<>') operation on two operands
        /// </summary>
        /// <param name="rhs"></param>
        /// <param name="validationResult"></param>
        /// <returns></returns>
        public IOperand NotEqualTo(IOperand rhs, ref ValidationResult validationResult)
        {
            object result = null;
            // Mirrors EqualTo with != and the same conversions, so for any input that converts
            // without throwing, the two return opposite values.
            switch (OperandType)
            {
                case VarDataType.VART_BOOL:
                    result = (Convert.ToBoolean(Value) != Convert.ToBoolean(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_INT8:
                    result = (Convert.ToSByte(Value) != Convert.ToSByte(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_INT16:
                    result = (Convert.ToInt16(Value) != Convert.ToInt16(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_INT32:
                    result = (Convert.ToInt32(Value) != Convert.ToInt32(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_UINT8:
                case VarDataType.VART_BYTE:
                    result = (Convert.ToByte(Value) != Convert.ToByte(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_UINT16:
                case VarDataType.VART_WORD:
                    result = (Convert.ToUInt16(Value) != Convert.ToUInt16(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_UINT32:
                case VarDataType.VART_DWORD:
                    result = (Convert.ToUInt32(Value) != Convert.ToUInt32(((Operand)rhs).Value));
                    break;
                default:
                    break;
            }
            if (result != null)
            {
                return new BoolOperand(result.ToString(), result) { OperandType = VarDataType.VART_BOOL };
            }
            validationResult.Isvalid = false;
            // This message uses the literal "<>" as the operator name instead of a resource entry.
            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_ARGUMENT_INVALID"), "<>"));                       
            return null;
        }

        /// <summary>
        ///  Apply "LESS THAN" ('<') operation on two operands
        /// </summary>
        /// <param name="rhs"></param>
        /// <param name="validationResult"></param>
        /// <returns></returns>
        public IOperand LessThan(IOperand rhs, ref ValidationResult validationResult)
        {
            object result = null;
            // Ordering uses the left tag's signedness, which decides both the result and what
            // throws. Under VART_INT8, -1 < 1 is true. Under VART_UINT32, a value of -1 on either
            // side makes Convert.ToUInt32 throw OverflowException to the caller.
            switch (OperandType)
            {
                case VarDataType.VART_INT8:
                    result = (Convert.ToSByte(Value) < Convert.ToSByte(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_INT16:
                    result = (Convert.ToInt16(Value) < Convert.ToInt16(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_INT32:
                    result = (Convert.ToInt32(Value) < Convert.ToInt32(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_UINT8:
                case VarDataType.VART_BYTE:
                    result = (Convert.ToByte(Value) < Convert.ToByte(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_UINT16:
                case VarDataType.VART_WORD:
                    result = (Convert.ToUInt16(Value) < Convert.ToUInt16(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_UINT32:
                case VarDataType.VART_DWORD:
                    result = (Convert.ToUInt32(Value) < Convert.ToUInt32(((Operand)rhs).Value));
                    break;
                default:
                    break;
            }
            if (result != null)
            {
                return new BoolOperand(result.ToString(), result) { OperandType = VarDataType.VART_BOOL };
            }
            // A VART_BOOL left tag has no ordering case and ends here, like any other unhandled
            // tag.
            validationResult.Isvalid = false;
            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_ARGUMENT_INVALID"), mResourceManager.GetString("OPERATOR_LESS_THAN")));                       
            return null;
        }
        /// <summary>
        /// Apply "LESS THAN or EQUALS TO" ('<=') operation on two operands
        /// </summary>
        /// <param name="rhs"></param>
        /// <param name="validationResult"></param>
        /// <returns></returns>
        public IOperand LessThanOrEqualTo(IOperand rhs, ref ValidationResult validationResult)
        {
            object result = null;
            // Uses the same conversions as LessThan, so equal values such as 7 and 7 give true
            // here and false there.
            switch (OperandType)
            {
                case VarDataType.VART_INT8:
                    result = (Convert.ToSByte(Value) <= Convert.ToSByte(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_INT16:
                    result = (Convert.ToInt16(Value) <= Convert.ToInt16(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_INT32:
                    result = (Convert.ToInt32(Value) <= Convert.ToInt32(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_UINT8:
                case VarDataType.VART_BYTE:
                    result = (Convert.ToByte(Value) <= Convert.ToByte(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_UINT16:
                case VarDataType.VART_WORD:
                    result = (Convert.ToUInt16(Value) <= Convert.ToUInt16(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_UINT32:
                case VarDataType.VART_DWORD:
                    result = (Convert.ToUInt32(Value) <= Convert.ToUInt32(((Operand)rhs).Value));
                    break;
                default:
                    break;
            }
            if (result != null)
            {
                return new BoolOperand(result.ToString(), result) { OperandType = VarDataType.VART_BOOL };
            }
            validationResult.Isvalid = false;
            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_ARGUMENT_INVALID"), mResourceManager.GetString("OPERATOR_LESS_THAN_EQUALS")));                       
            return null;
        }
        /// <summary>
        /// Apply "GREATER THAN" ('>') operation on two operands
        /// </summary>
        /// <param name="rhs"></param>
        /// <param name="validationResult"></param>
        /// <returns></returns>
        public IOperand GreaterThan(IOperand rhs, ref ValidationResult validationResult)
        {
            object result = null;
            // Same conversions as LessThan with the comparison reversed. Under VART_UINT8, 200 >
            // 100 is true, while under VART_INT8 the value 200 throws.
            switch (OperandType)
            {
                case VarDataType.VART_INT8:
                    result = (Convert.ToSByte(Value) > Convert.ToSByte(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_INT16:
                    result = (Convert.ToInt16(Value) > Convert.ToInt16(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_INT32:
                    result = (Convert.ToInt32(Value) > Convert.ToInt32(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_UINT8:
                case VarDataType.VART_BYTE:
                    result = (Convert.ToByte(Value) > Convert.ToByte(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_UINT16:
                case VarDataType.VART_WORD:
                    result = (Convert.ToUInt16(Value) > Convert.ToUInt16(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_UINT32:
                case VarDataType.VART_DWORD:
                    result = (Convert.ToUInt32(Value) > Convert.ToUInt32(((Operand)rhs).Value));
                    break;
                default:
                    break;
            }
            if (result != null)
            {
                return new BoolOperand(result.ToString(), result) { OperandType = VarDataType.VART_BOOL };
            }
            validationResult.Isvalid = false;
            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_ARGUMENT_INVALID"), mResourceManager.GetString("OPERATOR_GREATER_THAN")));                       
            return null;
        }
        /// <summary>
        /// Apply "GREATER THAN or EQUALS TO" ('>=') operation on two operands
        /// </summary>
        /// <param name="rhs"></param>
        /// <param name="validationResult"></param>
        /// <returns></returns>
        public IOperand GreaterThanOrEqualTo(IOperand rhs, ref ValidationResult validationResult)
        {
            object result = null;
            // Equal inputs give true. For any pair that converts without throwing, the result is
            // the negation of LessThan.
            switch (OperandType)
            {
                case VarDataType.VART_INT8:
                    result = (Convert.ToSByte(Value) >= Convert.ToSByte(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_INT16:
                    result = (Convert.ToInt16(Value) >= Convert.ToInt16(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_INT32:
                    result = (Convert.ToInt32(Value) >= Convert.ToInt32(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_UINT8:
                case VarDataType.VART_BYTE:
                    result = (Convert.ToByte(Value) >= Convert.ToByte(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_UINT16:
                case VarDataType.VART_WORD:
                    result = (Convert.ToUInt16(Value) >= Convert.ToUInt16(((Operand)rhs).Value));
                    break;
                case VarDataType.VART_UINT32:
                case VarDataType.VART_DWORD:
                    result = (Convert.ToUInt32(Value) >= Convert.ToUInt32(((Operand)rhs).Value));
                    break;
                default:
                    break;
            }
            if (result != null)
            {
                return new BoolOperand(result.ToString(), result) { OperandType = VarDataType.VART_BOOL };
            }
            validationResult.Isvalid = false;
            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_ARGUMENT_INVALID"), mResourceManager.GetString("OPERATOR_GREATER_THAN_EQUALS")));                       
            return null;
        }
        #endregion Comparison Operations
        #region "IConditional operations"
        /// <summary>
        /// Validate "IF" expression
        /// </summary>
        /// <param name="validationResult"></param>
        /// <returns></returns>
        public IOperand IF(ref ValidationResult validationResult)
        {
            object result = null;
            // Checks only that the condition's tag is VART_BOOL. Value is never read, so a
            // condition holding false still yields a BoolOperand of true.
            switch (OperandType)
            {
                case VarDataType.VART_BOOL:
                    result = true;
                    break;
                // All numeric tags and VART_FUNCTION fall through to default with result still
                // null, so a non-bool condition is reported invalid.
                case VarDataType.VART_INT8:
                case VarDataType.VART_INT16:
                case VarDataType.VART_INT32:
                case VarDataType.VART_UINT8:
                case VarDataType.VART_BYTE:
                case VarDataType.VART_UINT16:
                case VarDataType.VART_WORD:
                case VarDataType.VART_UINT32:
                case VarDataType.VART_DWORD:
                case VarDataType.VART_FUNCTION:  
                default:
                    break;
            }
            if (result != null)
            {
                return new BoolOperand(result.ToString(), result) { OperandType = VarDataType.VART_BOOL };
            }
            validationResult.Isvalid = false;
            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_ARGUMENT_INVALID"), mResourceManager.GetString("OPERATOR_IF")));                       
            return null;
        }
        /// <summary>
        /// Validate "ELSIF" expression
        /// </summary>
        /// <param name="validationResult"></param>
        /// <returns></returns>
        public IOperand ELSIF(ref ValidationResult validationResult)
        {
            object result = null;
            // Applies the same rule as IF: only a VART_BOOL tag passes, and the error names
            // OPERATOR_ELSIF.
            switch (OperandType)
            {
                case VarDataType.VART_BOOL:
                    result = true;
                    break;
                case VarDataType.VART_INT8:
                case VarDataType.VART_INT16:
                case VarDataType.VART_INT32:
                case VarDataType.VART_UINT8:
                case VarDataType.VART_BYTE:
                case VarDataType.VART_UINT16:
                case VarDataType.VART_WORD:
                case VarDataType.VART_UINT32:
                case VarDataType.VART_DWORD:
                case VarDataType.VART_FUNCTION:                    
                default:
                    break;
            }
            if (result != null)
            {
                return new BoolOperand(result.ToString(), result) { OperandType = VarDataType.VART_BOOL };
            }
            validationResult.Isvalid = false;
            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_ARGUMENT_INVALID"), mResourceManager.GetString("OPERATOR_ELSIF")));                       
            return null;
        }
        /// <summary>
        /// Validate "ELSE" expression
        /// </summary>
        /// <param name="validationResult"></param>
        /// <returns></returns>
        public IOperand ELSE(ref ValidationResult validationResult)
        {
            object result = null;
            // ELSE takes no condition. result is set to true before the check, so any operand,
            // whatever its tag or value, gets the true BoolOperand.
            result = true;
            if (result != null)
            {
                return new BoolOperand(result.ToString(), result) { OperandType = VarDataType.VART_BOOL };
            }
            validationResult.Isvalid = false;
            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_ARGUMENT_INVALID"), mResourceManager.GetString("OPERATOR_ELSE")));                       
            return null;
        }
        /// <summary>
        /// Validate "ENDIF" expression
        /// </summary>
        /// <param name="validationResult"></param>
        /// <returns></returns>
        public IOperand END_IF(ref ValidationResult validationResult)
        {
            object result = null;
            // Like ELSE, END_IF sets result to true before the check, so it returns the true
            // BoolOperand for any operand without reading its tag or value.
            result = true;
            if (result != null)
            {
                return new BoolOperand(result.ToString(), result) { OperandType = VarDataType.VART_BOOL };
            }
            validationResult.Isvalid = false;
            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_ARGUMENT_INVALID"), mResourceManager.GetString("OPERATOR_END_IF")));                       
            return null;
        }

        #endregion conditional checks
    }
}
