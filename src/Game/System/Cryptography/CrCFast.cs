using System;
using UnityEngine;

namespace Melbetix.Unity.Cryptography
{
    public class CrCFast
    {
        private static readonly int skCrcTableSize = 256;
        private static readonly int skWidth = sizeof(UInt32) * 8;
        private static readonly int skTopBit = 1 << (skWidth - 1);

        private static readonly UInt32 skPolynomial = 0x4c11db7;		// Standard CRC-32 polynomial
        private static readonly UInt32 skFinalXorValue = 0xffffffff;	// Final XOR value
        private static readonly UInt32 skInitialRemainder = 0xffffffff;	// NOTE: This can also be given a different initial remainder

        private UInt32[] crcTable;

        public CrCFast() { CrcInit(); }

        public void CrcFast()
        {
            CrcInit();
        }

        private void CrcInit()
        {
            unchecked
            {
                UInt32 remainder;

                crcTable = new UInt32[skCrcTableSize];
                // Compute the remainder of each possible dividend.
                for (int dividend = 0; dividend < skCrcTableSize; ++dividend)
                {
                    // Start with the dividend followed by zeros.
                    remainder = (UInt32)(dividend << (skWidth - 8));
                    // Perform modulo-2 division, a bit at a time.
                    for (int bit = 8; bit > 0; --bit)
                    {
                        // Try to divide the current data bit.
                        if ((remainder & skTopBit) != 0)
                        {
                            remainder = (remainder << 1) ^ skPolynomial;
                        }
                        else
                        {
                            remainder = (remainder << 1);
                        }
                    }
                    // Store the result into the table.
                    crcTable[dividend] = remainder;
                }
            }
        }

        public UInt32 DoCrc(byte[] message)
        {
            unchecked
            {
                int remainder = (int)skInitialRemainder;
                int msgLength = message.Length;
                byte data = 0;

                for (int byteIndex = 0; byteIndex < msgLength; ++byteIndex)
                {
                    data = (byte)(message[byteIndex] ^ (remainder >> (skWidth - 8)));
                    remainder = (int)(crcTable[data] ^ (remainder << 8));
                }

                // Finalize the CRC-32 value by XORing with the final XOR value.
                return ((uint)remainder ^ skFinalXorValue);
            }
        }

    }

}
