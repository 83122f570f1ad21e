/*
 * Holds a byte offset and a bit offset, together with their "byte.bit" text. The string
 * constructor parses that text and rebuilds StringValue from the parsed zero-based numbers, while
 * each property setter stores its own value and does not rebuild StringValue.
 */
using System;

namespace Ralsanix.Common.SimuResource
{
    public class ByteBit
    {
		#region Class Public Properties
		public string StringValue
		{
			get { return mStringValue; }
			set
			{
				if (value == mStringValue)
				{
					return;
				}
				mStringValue = value;
			}
		}

		private string mStringValue;

		public byte ByteValue
		{
			get { return mByteValue; }
			set
			{
				if (value == mByteValue)
				{
					return;
				}
				mByteValue= value;
			}
		}
		private byte mByteValue;

		public byte BitValue
		{
			get { return mBitValue; }
			set
			{
				if (value == mBitValue)
				{
					return;
				}
				mBitValue = value;
			}
		}
		private byte mBitValue;

		#endregion;

		/// <summary>
		/// Used when a saved project is read back: the three values are then set from the file.
		/// </summary>
		public ByteBit()
		{
		}

		/// <summary>
		/// The whole string is trimmed and split on dots, and anything but exactly two parts throws
		/// FormatException. A part that is not a number from 0 to 255 throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public ByteBit(string byteBitString,bool countFromOne = false)
		{
			var byteBitValues = byteBitString.Trim().Split(new char[] { '.' });
			if (byteBitValues.Length != 2)
			{
				throw new FormatException(GeneralMethods.mResourceManager.GetString("EXCEPTION_STRING_FORMAT_INVALID"));
			}

			if (!Byte.TryParse(byteBitValues[0], out mByteValue))
			{
				throw new ArgumentOutOfRangeException(nameof(byteBitString), GeneralMethods.mResourceManager.GetString("EXCEPTION_INVALID_BYTE_VALUE"));

			}
			if (!Byte.TryParse(byteBitValues[1], out mBitValue))
			{
				throw new ArgumentOutOfRangeException(nameof(byteBitString), GeneralMethods.mResourceManager.GetString("EXCEPTION_INVALID_BIT_VALUE"));

			}

			// With countFromOne the input is one-based, so zero in either part throws and
			// otherwise both are decremented: "3.1" gives ByteValue 2, BitValue 0 and StringValue
			// "2.0".
			if (countFromOne) 
			{
				if(mByteValue <= 0)
				{
					throw new ArgumentOutOfRangeException(nameof(byteBitString), GeneralMethods.mResourceManager.GetString("EXCEPTION_BYTE_LESS_THAN_1"));

				}else
				{
					mByteValue -= 1;
				}

				if (mBitValue <= 0)
				{
					throw new ArgumentOutOfRangeException(nameof(byteBitString), GeneralMethods.mResourceManager.GetString("EXCEPTION_BIT_LESS_THAN_1"));

				}
				else
				{
					mBitValue -= 1;
				}
			}

			mStringValue = String.Format("{0}.{1}", ByteValue, BitValue);
			return;
        }

    }
}
