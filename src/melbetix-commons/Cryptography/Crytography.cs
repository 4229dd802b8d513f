/*
 * Encrypts and decrypts byte data with Triple DES in CBC mode, taking the key and IV from strings
 * the caller passes in. The key is the UTF-8 bytes of serviceConfigId, cut to the provider's key
 * size and XORed with the bytes of userOnlineId. The IV is the UTF-8 bytes of titleId, cut to the
 * block size. Decrypting therefore needs the same three strings that were used to encrypt. Both
 * byte-array methods catch every exception and return null, so bad strings and cipher errors look
 * the same to callers.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace Melbetix.Unity.Cryptography
{
    public class Cryptography
    {
        private static byte[] GetKeyMaterial(int expectedBitCount, string serviceConfigId, string userOnlineId)
        {
            byte[] titleIdBytes = Encoding.UTF8.GetBytes(serviceConfigId);
            
            byte[] keyMaterial = null;
            // Ensure that the input is valid
            if ((expectedBitCount / 8 > titleIdBytes.Length) || ((expectedBitCount % 8) != 0))
            {
                throw new ArgumentException("Invalid key size");
            }

            // If inputs were same size as expected, just copy
            if ((expectedBitCount / 8) == titleIdBytes.Length)
            {
                keyMaterial = titleIdBytes;
            }
            else // Source is larger than expected. Extend it.
            {
                keyMaterial = new byte[expectedBitCount / 8];
                Buffer.BlockCopy(titleIdBytes, 0, keyMaterial, 0, (expectedBitCount / 8));
            }

            byte[] userId = Encoding.UTF8.GetBytes(userOnlineId);

            // The XOR covers only the overlap: a 10-byte userOnlineId changes key bytes 0 to 9, an
            // empty one leaves the key unchanged, and bytes past the key length are ignored.
            for (int i = 0; i < userId.Length && i < keyMaterial.Length; ++i)
            {
                keyMaterial[i] = (byte)(keyMaterial[i] ^ userId[i]);
            }

            return keyMaterial;
        }

        private static byte[] GetInitializationVector(int expectedBitCount, string titleId)
        {
            byte[] titleIdBytes = Encoding.UTF8.GetBytes(titleId);

            // Ensure that the input is valid
            if ((expectedBitCount / 8) > titleIdBytes.Length || ((expectedBitCount % 8) != 0))
            {
                throw new ArgumentException("Invalid initialization vector size");
            }

            // If inputs were same size as expected, just copy
            if ((expectedBitCount / 8) == titleIdBytes.Length)
            {
                return titleIdBytes;
            }

            // Source is larger than expected. Extend it.
            byte[] initializationVector = new byte[expectedBitCount / 8];
            Buffer.BlockCopy(titleIdBytes, 0, initializationVector, 0, (expectedBitCount / 8));
            return initializationVector;
        }

        private static byte[] PadData(byte[] data, uint padding)
        {
            // Rounds up to a multiple of padding. With 8, a 13-byte input gets (8 - 5) % 8 = 3
            // zero bytes to reach 16, and a 16-byte input gets (8 - 0) % 8 = 0.
            uint paddingAmount = (padding - ((uint)data.Length % padding)) % padding;
            uint paddedLength = (uint)data.Length + paddingAmount;
            byte[] paddedData = new byte[paddedLength];

            Buffer.BlockCopy(data, 0, paddedData, 0, data.Length);

            for (uint i = 0; i < paddingAmount; ++i)
            {
                paddedData[data.Length + i] = 0;
            }

            return paddedData;
        }

        private static byte[] UnpadData(byte[] data, uint padding)
        {
            // Drops any trailing partial block rather than removing padding: 21 bytes with block 8
            // become 21 - 5 = 16, and zeros added by PadData stay in place.
            uint unpaddedLength = (uint)data.Length - ((uint)data.Length % padding);
            byte[] unpaddedData = new byte[unpaddedLength];
            Buffer.BlockCopy(data, 0, unpaddedData, 0, unpaddedData.Length);
            return unpaddedData;
        }

        public static byte[] EncryptData(Stream stream, string serviceConfigId, string titleId, string userOnlineId)
        {
            byte[] data = new byte[stream.Length];
            // Reads from the stream's current position in one call. Unlike the byte-array
            // overload, it lets exceptions escape, such as the overflow from a length above
            // int.MaxValue.
            stream.Read(data, 0, Convert.ToInt32(stream.Length));
            byte[] encrypted = EncryptData(data, serviceConfigId, titleId, userOnlineId);
            return encrypted;
        }


        public static byte[] EncryptData(byte[] data, string serviceConfigId, string titleId, string userOnlineId)
        {
            byte[] result = null;

            try
            {
                MemoryStream memory = new MemoryStream();
                TripleDESCryptoServiceProvider myProvider = new TripleDESCryptoServiceProvider();
                myProvider.Padding = PaddingMode.Zeros;
                myProvider.Mode = CipherMode.CBC;

                byte[] keyMaterial = GetKeyMaterial(myProvider.KeySize, serviceConfigId, userOnlineId);
                byte[] initializationVector = GetInitializationVector(myProvider.BlockSize, titleId);

                CryptoStream crypto = new CryptoStream(memory, myProvider.CreateEncryptor(keyMaterial, initializationVector), CryptoStreamMode.Write);

                data = PadData(data, ((uint)myProvider.BlockSize / 8));

                crypto.Write(data, 0, data.Length);

                result = memory.ToArray();
            }
            catch (Exception)
            {
                result = null;
            }

            return result;
        }


        public static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
            {
                // Each byte becomes two lowercase hex digits, so {0x0A, 0xFF} gives "0aff".
                hex.AppendFormat("{0:x2}", b);
            }

            
            var finalHex = hex;
            return finalHex.ToString();
        }

        public static byte[] DecryptData(byte[] data, string serviceConfigId, string titleId, string userOnlineId)
        {
            byte[] result = null;
            try
            {
                TripleDESCryptoServiceProvider myProvider = new TripleDESCryptoServiceProvider();
                myProvider.Padding = PaddingMode.Zeros;
                myProvider.Mode = CipherMode.CBC;

                // CBC decryption works on whole blocks, so trailing bytes that cannot form a block
                // are cut first.
                data = UnpadData(data, (uint)myProvider.BlockSize / 8);

                MemoryStream memory = new MemoryStream(data);

                byte[] keyMaterial = GetKeyMaterial(myProvider.KeySize, serviceConfigId, userOnlineId);
                byte[] initializationVector = GetInitializationVector(myProvider.BlockSize, titleId);

                CryptoStream crypto = new CryptoStream(memory, myProvider.CreateDecryptor(keyMaterial, initializationVector), CryptoStreamMode.Read);

                // The output buffer matches the trimmed ciphertext length, so the zero bytes added
                // during encryption remain at its end.
                result = new byte[data.Length];
                crypto.Read(result, 0, result.Length);
            }
            catch (Exception)
            {
                result = null;
            }

            return result;
        }
    }
}
