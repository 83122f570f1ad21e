/*
 * Computes checksums over byte arrays with three table-driven variants. One is a 16-bit
 * right-shifting CRC whose table is built once per instance. The others are a 16-bit left-shifting
 * CRC and a 32-bit right-shifting CRC, and both rebuild their table on every call. The 16-bit
 * variants start from 0 with no final XOR, while the 32-bit one starts from all ones and XORs its
 * result with all ones.
 */
using System;

namespace Ralsanix.Common
{
    public class Crc16Ibm
    {
        const ushort POLYNOMIAL = 0x1021;
        readonly ushort[] table = new ushort[byte.MaxValue + 1];

        public Crc16Ibm()
        {
            // Each entry is the result of shifting its index out low bit first, XORing in the
            // polynomial whenever the outgoing bit is 1; for index 0 no bit is ever set, so
            // table[0] is 0.
            for (ushort index0 = 0; index0 < table.Length; ++index0)
            {
                ushort value0 = 0;
                ushort value1 = index0;

                for (byte index1 = 0; index1 < 8; ++index1)
                {
                    if (((value0 ^ value1) & 0x0001) != 0)
                        value0 = (ushort)((value0 >> 1) ^ POLYNOMIAL);
                    else
                        value0 >>= 1;

                    value1 >>= 1;
                }
                table[index0] = value0;
            }
        }

        public ushort ComputeChecksum(byte[] bytes)
        {
            ushort result = 0x0000;
            for (int index = 0; index < bytes.Length; ++index)
            {
                // The low byte of the running value mixed with the input byte selects the entry;
                // an empty array returns 0.
                byte lookupIndex = (byte)(result ^ bytes[index]);
                result = (ushort)((result >> 8) ^ table[lookupIndex]);
            }
            return result;
        }

        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            // BitConverter uses the machine's byte order, so on little-endian hardware the low
            // byte comes first.
            return BitConverter.GetBytes(ComputeChecksum(bytes));
        }

        public ushort Crc16Ccitt(byte[] bytes)
        {
            ushort[] table = new ushort[byte.MaxValue + 1];
            ushort ccittPolynomial = 0x1021;

            //Make lookup table
            for (int i = 0; i < table.Length; ++i)
            {
                ushort value1 = 0;
                ushort value2 = (ushort)(i << 8);
                for (int j = 0; j < 8; j++)
                {
                    if (((value1 ^ value2) & 0x8000) != 0)
                        value1 = (ushort)((value1 << 1) ^ ccittPolynomial);
                    else
                        value1 <<= 1;
                    value2 <<= 1;
                }
                table[i] = value1;
            }

            //Make checksum
            ushort crc = 0;
            for (int i = 0; i < bytes.Length; i++)
                crc = (ushort)((crc << 8) ^ table[(crc >> 8) ^ (0xFF & bytes[i])]);
            return crc;
        }

        public uint Crc32C(byte[] message)
        {
            try
            {
                uint[] table = new uint[256];
                if (table[1] == 0)
                {
                    for (uint i = 0; i <= 255; i++)
                    {
                        uint bitword = i;
                        for (int shift = 7; shift >= 0; shift--)
                        {
                            // Negating the low bit gives all ones or all zeros, so the polynomial
                            // is XORed in only when that bit is 1, with no branch.
                            uint mask = (uint)-(bitword & 1);
                            bitword = (bitword >> 1) ^ (0x04C11DB7 & mask);
                        }
                        table[i] = bitword;
                    }
                }
                uint wd = 0xffffffff;
                for (int i = 0; i < message.Length; i++)
                    wd = (wd >> 8) ^ table[(((int)wd) ^ message[i]) & 0xFF];
                return wd ^ (0xffffffff);
            }
            catch (Exception)
            {
                // Any exception, such as a null message, yields 0.
                return 0;
            }
        }
    }
}
