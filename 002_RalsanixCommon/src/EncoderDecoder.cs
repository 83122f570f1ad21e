/*
 * Decrypts files with AES, using a key derived from a password and a salt stored at the start of
 * the file. It also encrypts and decrypts strings with TripleDES under a key hashed from a
 * constant. FileDecrypt writes its output in chunks of up to 1 MiB and yields to the WPF
 * dispatcher between them. The two string methods mirror each other, so text from
 * EncryptPlainTextToCipherText round-trips through DecryptCipherTextToPlainText only with the same
 * constant.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System;
using System.Windows;
using System.Windows.Threading;

namespace Ralsanix.Common
{
    public static class EncoderDecoder
    {

        private const string _securityKey = "<SECURITY_KEY>";

        public static void FileDecrypt(string inputFile, string outputFile, string password)
        {
            byte[] passwordBytes = Encoding.UTF8.GetBytes(password);
            byte[] InitVectorBytes = new byte[32];
            FileStream fsCrypt = new FileStream(inputFile, FileMode.Open);
            // The first 32 bytes are the salt, and decryption reads on from just past them; if the
            // file is shorter, the rest of the salt stays zero.
            int initVector = fsCrypt.Read(InitVectorBytes, 0, InitVectorBytes.Length);

            AesManaged AES = new AesManaged();
            AES.KeySize = 256;
            AES.BlockSize = 128;

            Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(passwordBytes, InitVectorBytes, 50000);
            // Key and IV come in order from the same derivation, 32 bytes and then 16, so the
            // encrypting side must take them the same way with the same salt and 50000 iterations.
            AES.Key = key.GetBytes(AES.KeySize / 8);
            AES.IV = key.GetBytes(AES.BlockSize / 8);
            // Must match the padding used when encrypting; a mismatch or wrong password typically
            // surfaces as a CryptographicException from the read loop.
            AES.Padding = PaddingMode.ANSIX923;

            CryptoStream cs = new CryptoStream(fsCrypt, AES.CreateDecryptor(), CryptoStreamMode.Read);
            // The output file is created or truncated before anything is decrypted, so a failed
            // run leaves a partial file.
            FileStream fsOut = new FileStream(outputFile, FileMode.Create);
            int bufferLen = 1048576;
            byte[] buffer = new byte[bufferLen];
            try
            {
                while ((initVector = cs.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Invoking an empty action at Background priority blocks until queued
                    // dispatcher work of higher priority has run, which keeps a WPF UI responsive;
                    // it needs Application.Current to be set.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
                    fsOut.Write(buffer, 0, initVector);
                }
            }
            catch (CryptographicException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (cs != null)
                {
                    cs.Close();
                    cs.Dispose();
                    cs = null;
                }
                if (fsOut != null)
                {
                    fsOut.Close();
                    fsOut.Dispose();
                    fsOut = null;
                }
                if (fsCrypt != null)
                {
                    fsCrypt.Close();
                    fsCrypt.Dispose();
                    fsCrypt = null;
                }
            }
        }


        public static string EncryptPlainTextToCipherText(string PlainText)
        {
            
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(PlainText);
            MD5CryptoServiceProvider hash = new MD5CryptoServiceProvider();
            // The MD5 digest is 16 bytes, which TripleDES accepts as a two-part key; PKCS7 padding
            // lets input of any length go through one TransformFinalBlock call.
            byte[] hashBytes = hash.ComputeHash(Encoding.UTF8.GetBytes(_securityKey));
            hash.Clear();
            var symmetricKey = new TripleDESCryptoServiceProvider();
            {                
                symmetricKey.Key = hashBytes;
                symmetricKey.Mode = CipherMode.ECB;
                symmetricKey.Padding = PaddingMode.PKCS7;
            }
            
            byte[] encryptedBytes = symmetricKey.CreateEncryptor().TransformFinalBlock(plainTextBytes, 0, plainTextBytes.Length);
            symmetricKey.Clear();
            return Convert.ToBase64String(encryptedBytes, 0, encryptedBytes.Length);
        }

        public static string DecryptCipherTextToPlainText(string CipherText)
        {
            // Throws FormatException for text that is not valid Base64.
            byte[] encryptedBytes = Convert.FromBase64String(CipherText);
            MD5CryptoServiceProvider hash = new MD5CryptoServiceProvider();
            byte[] hashBytes = hash.ComputeHash(Encoding.UTF8.GetBytes(_securityKey));
            hash.Clear();

            var symmetricKey = new TripleDESCryptoServiceProvider();
            {
                symmetricKey.Key = hashBytes;
                symmetricKey.Mode = CipherMode.ECB;
                symmetricKey.Padding = PaddingMode.PKCS7;
            }

            
            byte[] decryptedBytes = symmetricKey.CreateDecryptor().TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length);
            symmetricKey.Clear();
            return Encoding.UTF8.GetString(decryptedBytes);
        }

    }
}
