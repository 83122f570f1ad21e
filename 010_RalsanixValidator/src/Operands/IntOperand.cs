/*
 * Performs integer arithmetic, shifts and rotations on operand values, and returns each result as
 * a new operand of the same declared data type. Every operation method switches on the left
 * operand's OperandType and reads both values, casting rhs to Operand. It computes at that type's
 * width and wraps the result in a fresh IntOperand whose name is the value's text and whose
 * OperandType is copied from the left side. The right value is converted or unboxed to the left
 * operand's type, whatever its own type is. On failure a method sets Isvalid to false, adds a
 * message to the ref ValidationResult and returns null; the arithmetic methods do this only for an
 * unlisted type, while the shift and rotate methods do it for any exception they catch.
 */
namespace Ralsanix.Validator.Operands
{
    #region

    using System;

    #endregion

    /// <summary>
    ///     sbyte, byte, short, ushort, int, uint
    /// </summary>
    public class IntOperand : Operand, IArithmeticOperations, IShiftAndRotateOperations
    {
        #region Constructors

        /// <summary>
        /// The operation methods build their results with this constructor, passing the value's
        /// text as the name and the boxed value itself.
        /// </summary>
        public IntOperand(string szVarName, object varValue) : base(szVarName, varValue)
        {
        }

        public IntOperand(string szVarName) : base(szVarName)
        {
        }

        #endregion

        /// <summary>
        /// Returns the name, not the value; for an operand produced by an operation the name is the
        /// result's text, so a DINT sum of 7 and 5 prints as "12".
        /// </summary>
        public override string ToString()
        {
            return m_szVarName;
        }

        #region Arithmetic Operations

        /// <summary>
        /// The left operand's OperandType picks the width, and rhs is converted with the same
        /// Convert call whatever its own type, so a SINT left side forces an 8-bit signed sum.
        /// Exceptions thrown by Convert, such as a value out of range for the target type, are not
        /// caught here and reach the caller rather than the ValidationResult.
        /// </summary>
        public IOperand Plus(IOperand rhs, ref ValidationResult validationResult)
        {
            object objResult = null;

            switch (OperandType)
            {
                case Ralsanix.Interfaces.VarDataType.SINT:
                    // sbyte operands are promoted to int, and the cast back keeps the low 8 bits
                    // in the default unchecked context, so 100 + 100 = 200 is stored as -56.
                    objResult = (sbyte) (Convert.ToSByte(Value) + Convert.ToSByte(((Operand) rhs).Value));
                    break;
                case Ralsanix.Interfaces.VarDataType.INT:
                    objResult = (short) (Convert.ToInt16(Value) + Convert.ToInt16(((Operand) rhs).Value));
                    break;
                case Ralsanix.Interfaces.VarDataType.DINT:
                    // int addition wraps in an unchecked context, so int.MaxValue + 1 gives
                    // int.MinValue.
                    objResult = Convert.ToInt32(Value) + Convert.ToInt32(((Operand) rhs).Value);
                    break;
                case Ralsanix.Interfaces.VarDataType.BYTE:
                // USINT shares the 8-bit unsigned path. Its results are stored as byte.
                case Ralsanix.Interfaces.VarDataType.USINT:
                    // The sum is computed as int and narrowed to byte, so 200 + 100 = 300 is
                    // stored as 44.
                    objResult = (byte) (Convert.ToByte(Value) + Convert.ToByte(((Operand) rhs).Value));
                    break;
                case Ralsanix.Interfaces.VarDataType.UINT:
                // WORD shares the 16-bit unsigned path, and its result is boxed as ushort.
                case Ralsanix.Interfaces.VarDataType.WORD:
                    objResult = (ushort) (Convert.ToUInt16(Value) + Convert.ToUInt16(((Operand) rhs).Value));
                    break;
                case Ralsanix.Interfaces.VarDataType.UDINT:
                case Ralsanix.Interfaces.VarDataType.DWORD:
                    // uint addition wraps at 2^32, so 4294967295 + 1 gives 0; the result stays a
                    // boxed uint for both UDINT and DWORD.
                    objResult = Convert.ToUInt32(Value) + Convert.ToUInt32(((Operand) rhs).Value);
                    break;
                // An unlisted type leaves objResult null, which the check below turns into a
                // validation error.
                default:
                    break;
            }
            if (null == objResult)
            {
                validationResult.Isvalid = false;
                // The localized format string receives the localized operator name as its
                // argument, so the message names which operator was refused.
                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_ARGUMENT_INVALID"), mResourceManager.GetString("OPERATOR_PLUS")));
                return null;
            }

            // The result is a new operand; neither this nor rhs is changed.
            return new IntOperand(objResult.ToString(),objResult) {OperandType = OperandType};
        }

        /// <summary>
        /// Same dispatch and error path as Plus, with each difference narrowed to the left
        /// operand's width.
        /// </summary>
        public IOperand Minus(IOperand rhs, ref ValidationResult validationResult)
        {
            object objResult = null;

            switch (OperandType)
            {
                case Ralsanix.Interfaces.VarDataType.SINT:
                    objResult = (sbyte) (Convert.ToSByte(Value) - Convert.ToSByte(((Operand) rhs).Value));
                    break;
                case Ralsanix.Interfaces.VarDataType.INT:
                    objResult = (short) (Convert.ToInt16(Value) - Convert.ToInt16(((Operand) rhs).Value));
                    break;
                case Ralsanix.Interfaces.VarDataType.DINT:
                    objResult = Convert.ToInt32(Value) - Convert.ToInt32(((Operand) rhs).Value);
                    break;
                case Ralsanix.Interfaces.VarDataType.BYTE:
                case Ralsanix.Interfaces.VarDataType.USINT:
                    // An unsigned difference below zero wraps, so 3 - 5 = -2 is narrowed to 254.
                    objResult = (byte) (Convert.ToByte(Value) - Convert.ToByte(((Operand) rhs).Value));
                    break;
                case Ralsanix.Interfaces.VarDataType.UINT:
                case Ralsanix.Interfaces.VarDataType.WORD:
                    objResult = (ushort) (Convert.ToUInt16(Value) - Convert.ToUInt16(((Operand) rhs).Value));
                    break;
                case Ralsanix.Interfaces.VarDataType.UDINT:
                case Ralsanix.Interfaces.VarDataType.DWORD:
                    // uint subtraction wraps in an unchecked context, so 3 - 5 gives 4294967294.
                    objResult = Convert.ToUInt32(Value) - Convert.ToUInt32(((Operand) rhs).Value);
                    break;
                default:
                    break;
            }
            if (null == objResult)
            {
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_ARGUMENT_INVALID"), mResourceManager.GetString("OPERATOR_MINUS")));
                return null;
            }

            return new IntOperand(objResult.ToString(),objResult) {OperandType = OperandType};
        }

        /// <summary>
        /// Same dispatch and error path as Plus; products are narrowed the same way.
        /// </summary>
        public IOperand Multiply(IOperand rhs, ref ValidationResult validationResult)
        {
            object objResult = null;

            switch (OperandType)
            {
                case Ralsanix.Interfaces.VarDataType.SINT:
                    objResult = (sbyte) (Convert.ToSByte(Value) * Convert.ToSByte(((Operand) rhs).Value));
                    break;
                case Ralsanix.Interfaces.VarDataType.INT:
                    // Both shorts are promoted to int, so 300 * 300 = 90000 is formed exactly and
                    // the cast keeps its low 16 bits, giving 24464.
                    objResult = (short) (Convert.ToInt16(Value) * Convert.ToInt16(((Operand) rhs).Value));
                    break;
                case Ralsanix.Interfaces.VarDataType.DINT:
                    objResult = Convert.ToInt32(Value) * Convert.ToInt32(((Operand) rhs).Value);
                    break;
                case Ralsanix.Interfaces.VarDataType.BYTE:
                case Ralsanix.Interfaces.VarDataType.USINT:
                    // 16 * 16 = 256 is narrowed to byte, giving 0.
                    objResult = (byte) (Convert.ToByte(Value) * Convert.ToByte(((Operand) rhs).Value));
                    break;
                case Ralsanix.Interfaces.VarDataType.UINT:
                case Ralsanix.Interfaces.VarDataType.WORD:
                    objResult = (ushort) (Convert.ToUInt16(Value) * Convert.ToUInt16(((Operand) rhs).Value));
                    break;
                case Ralsanix.Interfaces.VarDataType.UDINT:
                case Ralsanix.Interfaces.VarDataType.DWORD:
                    objResult = Convert.ToUInt32(Value) * Convert.ToUInt32(((Operand) rhs).Value);
                    break;
                default:
                    break;
            }
            if (null == objResult)
            {
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_ARGUMENT_INVALID"), mResourceManager.GetString("OPERATOR_MULTIPLY")));
                return null;
            }

            return new IntOperand(objResult.ToString(),objResult) {OperandType = OperandType};
        }

        /// <summary>
        /// Integer division truncates toward zero, so -7 / 2 gives -3. A zero right value raises
        /// DivideByZeroException, which this method does not catch, so it reaches the caller
        /// instead of the ValidationResult.
        /// </summary>
        public IOperand Divide(IOperand rhs, ref ValidationResult validationResult)
        {
            object objResult = null;

            switch (OperandType)
            {
                case Ralsanix.Interfaces.VarDataType.SINT:
                    // The quotient is formed in int, so -128 / -1 yields 128, and the sbyte cast
                    // turns it back into -128.
                    objResult = (sbyte) (Convert.ToSByte(Value) / Convert.ToSByte(((Operand) rhs).Value));
                    break;
                case Ralsanix.Interfaces.VarDataType.INT:
                    objResult = (short) (Convert.ToInt16(Value) / Convert.ToInt16(((Operand) rhs).Value));
                    break;
                case Ralsanix.Interfaces.VarDataType.DINT:
                    objResult = Convert.ToInt32(Value) / Convert.ToInt32(((Operand) rhs).Value);
                    break;
                case Ralsanix.Interfaces.VarDataType.BYTE:
                case Ralsanix.Interfaces.VarDataType.USINT:
                    // Unsigned division of bytes: 255 / 16 gives 15, the remainder being dropped.
                    objResult = (byte) (Convert.ToByte(Value) / Convert.ToByte(((Operand) rhs).Value));
                    break;
                case Ralsanix.Interfaces.VarDataType.UINT:
                case Ralsanix.Interfaces.VarDataType.WORD:
                    objResult = (ushort) (Convert.ToUInt16(Value) / Convert.ToUInt16(((Operand) rhs).Value));
                    break;
                case Ralsanix.Interfaces.VarDataType.UDINT:
                case Ralsanix.Interfaces.VarDataType.DWORD:
                    objResult = Convert.ToUInt32(Value) / Convert.ToUInt32(((Operand) rhs).Value);
                    break;
                default:
                    break;
            }
            if (null == objResult)
            {
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_ARGUMENT_INVALID"), mResourceManager.GetString("OPERATOR_DIVIDE")));
                return null;
            }

            return new IntOperand(objResult.ToString(),objResult) {OperandType = OperandType};
        }

        /// <summary>
        /// The remainder takes the sign of the left value, so -7 % 3 gives -1 and 7 % -3 gives 1; a
        /// zero right value raises DivideByZeroException, uncaught here.
        /// </summary>
        public IOperand Modulo(IOperand rhs, ref ValidationResult validationResult)
        {
            object objResult = null;

            switch (OperandType)
            {
                case Ralsanix.Interfaces.VarDataType.SINT:
                    objResult = (sbyte) (Convert.ToSByte(Value) % Convert.ToSByte(((Operand) rhs).Value));
                    break;
                case Ralsanix.Interfaces.VarDataType.INT:
                    objResult = (short) (Convert.ToInt16(Value) % Convert.ToInt16(((Operand) rhs).Value));
                    break;
                case Ralsanix.Interfaces.VarDataType.DINT:
                    objResult = Convert.ToInt32(Value) % Convert.ToInt32(((Operand) rhs).Value);
                    break;
                case Ralsanix.Interfaces.VarDataType.BYTE:
                case Ralsanix.Interfaces.VarDataType.USINT:
                    // Unsigned remainder: 200 % 7 gives 4.
                    objResult = (byte) (Convert.ToByte(Value) % Convert.ToByte(((Operand) rhs).Value));
                    break;
                case Ralsanix.Interfaces.VarDataType.UINT:
                case Ralsanix.Interfaces.VarDataType.WORD:
                    objResult = (ushort) (Convert.ToUInt16(Value) % Convert.ToUInt16(((Operand) rhs).Value));
                    break;
                case Ralsanix.Interfaces.VarDataType.UDINT:
                case Ralsanix.Interfaces.VarDataType.DWORD:
                    objResult = Convert.ToUInt32(Value) % Convert.ToUInt32(((Operand) rhs).Value);
                    break;
                default:
                    break;
            }
            if (null == objResult)
            {
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_ARGUMENT_INVALID"), mResourceManager.GetString("OPERATOR_MODULO")));
                return null;
            }

            return new IntOperand(objResult.ToString(),objResult) {OperandType = OperandType};
        }

        #endregion

        #region Shift Rotate Operations

        /// <summary>
        /// objResult starts as a boxed int 0, not null, so an unlisted type returns an operand
        /// named "0" holding int 0 and adds no error. The casts here are unboxing casts and need
        /// the boxed value to be exactly the named type, so a SINT operand holding a boxed int
        /// throws InvalidCastException; the catch below turns it into a validation message.
        /// </summary>
        public IOperand SHL(IOperand rhs, ref ValidationResult validationResult)
        {
            object objResult = 0;
            try
            {
                switch (this.OperandType)
                {
                    case Ralsanix.Interfaces.VarDataType.SINT:
                    {
                        var varA = (sbyte) this.Value;
                        var varB = (sbyte) ((Operand) rhs).Value;
                        // C# promotes sbyte to int and masks the shift count to its low 5 bits. So
                        // 64 << 1 = 128 is masked to 0x80 and cast to -128, a count of 9 gives 0,
                        // and a count of 32 acts as 0 and returns the value unchanged.
                        objResult = (sbyte)((varA<<varB) & 0xff);
                    }
                        break;
                    case Ralsanix.Interfaces.VarDataType.INT:
                    {
                        var varA = (short) this.Value;
                        var varB = (short) ((Operand) rhs).Value;
                        // 0x4000 << 1 = 0x8000 keeps its low 16 bits and becomes -32768 after the
                        // short cast.
                        objResult = (short)((varA<<varB) & 0xffff);
                    }
                        break;
                    case Ralsanix.Interfaces.VarDataType.DINT:
                    {
                        var varA = (int) this.Value;
                        var varB = (int) ((Operand) rhs).Value;
                        // The mask is all ones and leaves the value unchanged; bits shifted past
                        // bit 31 are simply lost, so 0x40000000 << 1 gives int.MinValue.
                        objResult = varA << varB & unchecked((int) 0xffffffff);
                    }
                        break;
                    case Ralsanix.Interfaces.VarDataType.BYTE:
                    case Ralsanix.Interfaces.VarDataType.USINT:
                    {
                        var varA = (byte) this.Value;
                        var varB = (byte) ((Operand) rhs).Value;
                        // Bits moved above bit 7 are cut off by the mask, so 0xF0 << 2 gives 0xC0.
                        objResult = (byte)((varA<<varB) & 0xff);
                    }
                        break;
                    case Ralsanix.Interfaces.VarDataType.UINT:
                    case Ralsanix.Interfaces.VarDataType.WORD:
                    {
                        var varA = (ushort) this.Value;
                        var varB = (ushort) ((Operand) rhs).Value;
                        objResult = (ushort)((varA<<varB) & 0xffff);
                    }
                        break;
                    case Ralsanix.Interfaces.VarDataType.UDINT:
                    case Ralsanix.Interfaces.VarDataType.DWORD:
                    {
                        var varA = (uint) this.Value;
                        // The count is unboxed as uint and converted to int, because the shift
                        // operator needs an int count.
                        var varB = (int) (uint) ((Operand) rhs).Value;
                        // The mask is a no-op on a uint; the result stays a boxed uint.
                        objResult = varA << varB & 0xffffffff;
                    }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception excep)
            {
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add(excep.Message);
                return null;
            }

            return new IntOperand(objResult.ToString(),objResult) {OperandType = OperandType};
        }

        /// <summary>
        /// Same dispatch, initial value and exception handling as SHL, with right shifts.
        /// </summary>
        public IOperand SHR(IOperand rhs, ref ValidationResult validationResult)
        {
            object objResult = 0;
            try
            {
                switch (this.OperandType)
                {
                    case Ralsanix.Interfaces.VarDataType.SINT:
                    {
                        var varA = (sbyte) this.Value;
                        var varB = (sbyte) ((Operand) rhs).Value;
                        // Converting the sbyte to uint copies the sign bit into the high bits. So
                        // -128 becomes 0xFFFFFF80, shifting by 1 gives 0x7FFFFFC0, and the low
                        // byte 0xC0 casts to -64. For counts up to 24 the vacated bits of the byte
                        // therefore match the sign.
                        objResult = (sbyte)(((uint) varA >> varB) & 0xff);
                    }
                        break;
                    case Ralsanix.Interfaces.VarDataType.INT:
                    {
                        var varA = (short) this.Value;
                        var varB = (short) ((Operand) rhs).Value;
                        // Same sign filling as the SINT case, here for counts up to 16: -32768 >>
                        // 1 gives -16384.
                        objResult = (short)(((uint) varA >> varB) & 0xffff);
                    }
                        break;
                    case Ralsanix.Interfaces.VarDataType.DINT:
                    {
                        var varA = (int) this.Value;
                        var varB = (int) ((Operand) rhs).Value;
                        // The uint conversion makes this a logical shift that pulls in zeros, so
                        // -8 >> 1 gives 2147483644 rather than -4.
                        objResult = (int) ((uint) varA >> varB) & unchecked((int) 0xffffffff);
                    }
                        break;
                    case Ralsanix.Interfaces.VarDataType.BYTE:
                    case Ralsanix.Interfaces.VarDataType.USINT:
                    {
                        var varA = (byte) this.Value;
                        var varB = (byte) ((Operand) rhs).Value;
                        // byte values are never negative, so zeros fill in from the top: 0x80 >> 3
                        // gives 0x10.
                        objResult = (byte)((varA>>varB) & 0xff);
                    }
                        break;
                    case Ralsanix.Interfaces.VarDataType.UINT:
                    case Ralsanix.Interfaces.VarDataType.WORD:
                    {
                        var varA = (ushort) this.Value;
                        var varB = (ushort) ((Operand) rhs).Value;
                        objResult = (ushort)((varA>>varB) & 0xffff);
                    }
                        break;
                    case Ralsanix.Interfaces.VarDataType.UDINT:
                    case Ralsanix.Interfaces.VarDataType.DWORD:
                    {
                        var varA = (uint) this.Value;
                        var varB = (int) (uint) ((Operand) rhs).Value;
                        // A logical right shift on uint; the mask has no effect.
                        objResult = varA >> varB & 0xffffffff;
                    }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception excep)
            {
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add(excep.Message);
                return null;
            }

            return new IntOperand(objResult.ToString(),objResult) {OperandType = OperandType};
        }

        /// <summary>
        /// Same dispatch, initial value and exception handling as SHL. Each value is widened to
        /// uint with no sign extension, so the bits leaving the top can be shifted back in at the
        /// bottom. Counts from 0 to the type's bit width give a proper rotation.
        /// </summary>
        public IOperand ROL(IOperand rhs, ref ValidationResult validationResult)
        {
            object objResult = 0;
            try
            {
                switch (this.OperandType)
                {
                    case Ralsanix.Interfaces.VarDataType.SINT:
                    {
                        // Reading the sbyte as a byte first keeps varA within 0..255, so no sign
                        // bits leak into the wrapped-around part.
                        var varA = (uint) (byte) (sbyte) this.Value;
                        var varB = (sbyte) ((Operand) rhs).Value;
                        // Left part is masked to the byte, and the right part brings back the bits
                        // that left the top. For example 0x81 (-127) rotated by 1 gives 0x02 |
                        // 0x01 = 0x03.
                        objResult = (sbyte)(varA << varB & 0xff | varA >> 8 - varB);
                    }
                        break;
                    case Ralsanix.Interfaces.VarDataType.INT:
                    {
                        var varA = (uint) (ushort) (short) this.Value;
                        var varB = (short) ((Operand) rhs).Value;
                        objResult = (short)(varA << varB & 0xffff | varA >> 16 - varB);
                    }
                        break;
                    case Ralsanix.Interfaces.VarDataType.DINT:
                    {
                        var varA = (uint) (int) this.Value;
                        var varB = (int) ((Operand) rhs).Value;
                        // With a count of 0 the right part shifts by 32, which C# masks to 0. The
                        // value is ORed with itself and comes back unchanged.
                        objResult = (int) (varA<<varB & 0xffffffff | varA>>32-varB);
                    }
                        break;
                    case Ralsanix.Interfaces.VarDataType.BYTE:
                    case Ralsanix.Interfaces.VarDataType.USINT:
                    {
                        var varA = (uint) (byte) this.Value;
                        var varB = (byte) ((Operand) rhs).Value;
                        // 0xF0 rotated by 4 gives (0xF00 & 0xFF) | (0xF0 >> 4) = 0x0F.
                        objResult = (byte)(varA << varB & 0xff | varA >> 8 - varB);
                    }
                        break;
                    case Ralsanix.Interfaces.VarDataType.UINT:
                    case Ralsanix.Interfaces.VarDataType.WORD:
                    {
                        var varA = (uint) (ushort) this.Value;
                        var varB = (ushort) ((Operand) rhs).Value;
                        objResult = (ushort)(varA << varB & 0xffff | varA >> 16 - varB);
                    }
                        break;
                    case Ralsanix.Interfaces.VarDataType.UDINT:
                    case Ralsanix.Interfaces.VarDataType.DWORD:
                    {
                        var varA = (uint) this.Value;
                        var varB = (int) (uint) ((Operand) rhs).Value;
                        // Both halves are uint and the result stays a boxed uint.
                        objResult = varA << varB & 0xffffffff | varA >> 32 - varB;
                    }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception excep)
            {
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add(excep.Message);
                return null;
            }

            return new IntOperand(objResult.ToString(),objResult) {OperandType = OperandType};
        }

        /// <summary>
        /// Mirror of ROL: the right shift gives the low part and the left shift by the remaining
        /// width brings the bits that fell off the bottom back in at the top.
        /// </summary>
        public IOperand ROR(IOperand rhs, ref ValidationResult validationResult)
        {
            object objResult = 0;
            try
            {
                switch (this.OperandType)
                {
                    case Ralsanix.Interfaces.VarDataType.SINT:
                    {
                        var varA = (uint) (byte) (sbyte) this.Value;
                        var varB = (sbyte) ((Operand) rhs).Value;
                        // The left-shifted part is not masked; the narrowing cast drops its excess
                        // bits. 0x81 rotated right by 1 gives 0x40 | 0x4080 = 0x40C0, whose low
                        // byte 0xC0 casts to -64.
                        objResult = (sbyte)(varA >> varB & 0xff | varA << 8 - varB);
                    }
                        break;
                    case Ralsanix.Interfaces.VarDataType.INT:
                    {
                        var varA = (uint) (ushort) (short) this.Value;
                        var varB = (short) ((Operand) rhs).Value;
                        objResult = (short)(varA >> varB & 0xffff | varA << 16 - varB);
                    }
                        break;
                    case Ralsanix.Interfaces.VarDataType.DINT:
                    {
                        var varA = (uint) (int) this.Value;
                        var varB = (int) ((Operand) rhs).Value;
                        // Shifting the uint left by 32 - varB wraps at bit 31 by itself, so no
                        // mask is needed on that part before the cast to int.
                        objResult = (int) (varA>>varB & 0xffffffff | varA<<32-varB);
                    }
                        break;
                    case Ralsanix.Interfaces.VarDataType.BYTE:
                    case Ralsanix.Interfaces.VarDataType.USINT:
                    {
                        var varA = (uint) (byte) this.Value;
                        var varB = (byte) ((Operand) rhs).Value;
                        objResult = (byte)(varA >> varB & 0xff | varA << 8 - varB);
                    }
                        break;
                    case Ralsanix.Interfaces.VarDataType.UINT:
                    case Ralsanix.Interfaces.VarDataType.WORD:
                    {
                        var varA = (uint) (ushort) this.Value;
                        var varB = (ushort) ((Operand) rhs).Value;
                        // 0x0001 rotated right by 1 gives 0 | 0x8000, stored as ushort 32768.
                        objResult = (ushort)(varA >> varB & 0xffff | varA << 16 - varB);
                    }
                        break;
                    case Ralsanix.Interfaces.VarDataType.UDINT:
                    case Ralsanix.Interfaces.VarDataType.DWORD:
                    {
                        var varA = (uint) this.Value;
                        var varB = (int) (uint) ((Operand) rhs).Value;
                        // uint shifts discard overflow bits on their own, so the result is already
                        // 32-bit; it stays a boxed uint.
                        objResult = varA >> varB & 0xffffffff | varA << 32 - varB;
                    }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception excep)
            {
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add(excep.Message);
                return null;
            }

            // The rotated value becomes a new operand named by its text with the left operand's
            // OperandType.
            return new IntOperand(objResult.ToString(),objResult) {OperandType = OperandType};
        }

        #endregion
    }
}
