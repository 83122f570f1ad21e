/*
 * Appends and checks a two-byte checksum on byte frames. AddCrc computes it with
 * Crc16Ibm.Crc16Ccitt and returns a new, longer array. IsMatchCrc removes the last two bytes,
 * rebuilds the frame with AddCrc and compares it with the input. Combine joins two arrays.
 */
using Ralsanix.Common;
using System;
using System.Collections;
namespace Ralsanix.AccessDevice
{
    internal static class CommonApi
    {
        private const int SIZE_CRC = 2;

        /// <summary>
        /// CRC 16를 계산 및 입력하여 반환.
        /// </summary>
        public static byte[] AddCrc(byte[] command)
        {
            byte[] buffer = new byte[command.Length + SIZE_CRC];
            //crc 계산 하기
            Crc16Ibm crc = new Crc16Ibm();
            ushort s = crc.Crc16Ccitt(command);

            Array.Copy(command, 0, buffer, 0, command.Length);

            //Add CRC
            buffer[buffer.Length - 2] = (byte)(s & 0xFF);
            // The low byte goes second to last and the high byte last, so a checksum of 0x1234
            // ends the frame with 0x34, 0x12.
            buffer[buffer.Length - 1] = (byte)(s >> 8);

            return buffer;
        }

        public static byte[] Combine(byte[] first, byte[] second)
        {
            byte[] bytes = new byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, bytes, 0, first.Length);
            Buffer.BlockCopy(second, 0, bytes, first.Length, second.Length);

            return bytes;
        }

        public static bool IsMatchCrc(byte[] data)
        {
            try
            {
                // Input shorter than two bytes gives a negative length and throws, which the catch
                // turns into false.
                byte[] copyData = new byte[data.Length - SIZE_CRC];
                Buffer.BlockCopy(data, 0, copyData, 0, data.Length - SIZE_CRC);

                byte[] addedCrc = AddCrc(copyData);

                // Compares element by element; a plain array Equals would only compare references.
                return StructuralComparisons.StructuralEqualityComparer.Equals(addedCrc, data);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
