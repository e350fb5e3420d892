/*
 * Encrypts and decrypts strings and files with DES. Both the 8-byte key and the 8-byte IV come
 * from the SHA-1 digest of a key string, read as bytes in the system default code page. Each of
 * the four public methods uses the stored default key when given an empty one, rebuilds the key
 * and IV itself, and pushes the data through a CryptoStream into memory. Strings travel as
 * uppercase hex, two digits per byte, so DecryptString reads what EncryptString wrote with the
 * same key. Failures are logged with a leading "!" and returned as an empty string or false rather
 * than thrown.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// MyEncrypt 的摘要说明
/// </summary>
public class MyEncrypt
{
    public static string EncryptString(string inputStr, string keyStr)
    {
        try
        {
            // The provider's default CBC mode with PKCS7 padding sets the output length: a 5-byte
            // input fills one 8-byte block and gives 16 hex digits, while an input of exactly 8
            // bytes gains a whole padding block and gives 32 digits.
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            if (keyStr == "")
            {
                keyStr = key;
            }
            // Encoding.Default is the machine's code page, so characters outside it cannot
            // survive, and text encrypted on a server with another code page decodes to different
            // characters.
            byte[] Buffer = System.Text.Encoding.Default.GetBytes(inputStr);
            byte[] Key = System.Text.Encoding.Default.GetBytes(keyStr);

            SHA1 sha1 = new SHA1Managed();
            // The digest is 20 bytes long: bytes 0 to 7 become the key, bytes 8 to 15 become the
            // IV, and the last four are not used, so a given key string always yields the same key
            // and IV.
            byte[] keyHash = sha1.ComputeHash(Key);

            // sKey and sIV are static fields, not locals, and every call of each method here
            // writes them again.
            sKey = new byte[8];
            sIV = new byte[8];

            for (int i = 0; i < 8; i++)
            {
                sKey[i] = keyHash[i];
            }

            for (int i = 8; i < 16; i++)
            {
                sIV[i - 8] = keyHash[i];
            }
            des.Key = sKey;
            des.IV = sIV;

            MemoryStream ms = new MemoryStream();
            CryptoStream Stream = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);

            Stream.Write(Buffer, 0, Buffer.Length);
            // FlushFinalBlock writes the padded last block; reading ms before this step would miss
            // up to 8 bytes.
            Stream.FlushFinalBlock();
            //try to get the Encrypted string 

            StringBuilder ret = new StringBuilder();

            foreach (byte b in ms.ToArray())
            {
                // "X2" gives two uppercase hex digits per byte, for example 10 becomes "0A", which
                // is the pairing DecryptString reads back.
                ret.AppendFormat("{0:X2}", b);
            }

            Stream.Close();
            ms.Close();

            return ret.ToString();
        }
        catch (Exception ex)
        {
            Log.SaveLog("!EncryptString " + ex.Message);
            // An empty return from this method only ever means failure, because even an empty
            // input encrypts to one padding block of 16 hex digits.
            return "";
        }
    }

    public static Boolean EncryptFile(string filePath, string savePath, string keyStr)
    {
        try
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();

            if (keyStr == "")
            {
                keyStr = key;
            }
            // The whole input file and then its whole ciphertext are held in memory at once before
            // anything is written.
            FileStream fileIn = File.OpenRead(filePath);
            byte[] Buffer = new byte[fileIn.Length];
            fileIn.Read(Buffer, 0, (int)fileIn.Length);
            fileIn.Close();
            byte[] Key = System.Text.Encoding.Default.GetBytes(keyStr);
            SHA1 sha1 = new SHA1Managed();
            byte[] keyHash = sha1.ComputeHash(Key);
            sKey = new byte[8];
            sIV = new byte[8];

            for (int i = 0; i < 8; i++)
            {
                sKey[i] = keyHash[i];
            }

            for (int i = 8; i < 16; i++)
            {
                sIV[i - 8] = keyHash[i];
            }
            des.Key = sKey;
            des.IV = sIV;

            MemoryStream ms = new MemoryStream();
            CryptoStream Stream = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);

            Stream.Write(Buffer, 0, Buffer.Length);
            Stream.FlushFinalBlock();
            // File.Create replaces any file already at savePath.
            FileStream fileOut = File.Create(savePath);
            foreach (byte b in ms.ToArray())
            {
                fileOut.WriteByte(b);
            }
            fileOut.Close();
            Stream.Close();
            ms.Close();
            return true;
        }
        catch (Exception ex)
        {
            Log.SaveLog("!EncryptFile " + ex.Message);
            return false;
        }
    }

    public static string DecryptString(string inputStr, string keyStr)
    {
        try
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            if (keyStr == "")
            {
                keyStr = key;
            }
            // Each pair of hex digits makes one byte, so "0A1F" gives bytes 10 and 31; an odd last
            // character is ignored, and a non-hex pair makes Convert throw, which ends in the
            // catch with "".
            byte[] Input = new byte[inputStr.Length / 2];
            for (int x = 0; x < inputStr.Length / 2; x++)
            {
                int i = (Convert.ToInt32(inputStr.Substring(x * 2, 2), 16));
                Input[x] = (byte)i;
            }
            byte[] Key = System.Text.Encoding.Default.GetBytes(keyStr);
            SHA1 sha1 = new SHA1Managed();

            byte[] keyHash = sha1.ComputeHash(Key);
            sKey = new byte[8];
            sIV = new byte[8];

            for (int i = 0; i < 8; i++)
            {
                sKey[i] = keyHash[i];
            }
            for (int i = 8; i < 16; i++)
            {
                sIV[i - 8] = keyHash[i];
            }
            des.Key = sKey;
            des.IV = sIV;

            MemoryStream ms = new MemoryStream();
            // A different key or altered input normally fails the padding check in FlushFinalBlock
            // and lands in the catch.
            CryptoStream Stream = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);

            Stream.Write(Input, 0, Input.Length);
            Stream.FlushFinalBlock();

            // The bytes are decoded with the same default code page that EncryptString used to
            // encode them.
            return System.Text.Encoding.Default.GetString(ms.ToArray());

        }
        catch (Exception ex)
        {
            Log.SaveLog("!DecryptString " + ex.Message);
            // Unlike EncryptString, "" can also be a real result here, when the plaintext itself
            // was empty.
            return "";
        }
    }

    public static Boolean DecryptFile(string filePath, string savePath, string keyStr)
    {
        try
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();

            if (keyStr == "")
            {
                keyStr = key;
            }
            FileStream fileIn = File.OpenRead(filePath);
            byte[] Buffer = new byte[fileIn.Length];
            fileIn.Read(Buffer, 0, (int)fileIn.Length);
            fileIn.Close();
            byte[] Key = System.Text.Encoding.Default.GetBytes(keyStr);
            SHA1 sha1 = new SHA1Managed();
            byte[] keyHash = sha1.ComputeHash(Key);
            sKey = new byte[8];
            sIV = new byte[8];

            for (int i = 0; i < 8; i++)
            {
                sKey[i] = keyHash[i];
            }
            for (int i = 8; i < 16; i++)
            {
                sIV[i - 8] = keyHash[i];
            }
            des.Key = sKey;
            des.IV = sIV;

            MemoryStream ms = new MemoryStream();
            CryptoStream Stream = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);

            Stream.Write(Buffer, 0, Buffer.Length);
            Stream.FlushFinalBlock();
            // The padding check runs in FlushFinalBlock before this line, so a failed decryption
            // returns false without creating the output file.
            FileStream fileOut = File.Create(savePath);
            foreach (byte b in ms.ToArray())
            {
                fileOut.WriteByte(b);
            }
            fileOut.Close();
            Stream.Close();
            ms.Close();
            return true;
        }
        catch (Exception ex)
        {
            Log.SaveLog("!DecryptFile " + ex.Message);
            return false;
        }
    }
    /// <summary>
    /// The default key, used whenever a caller passes an empty key string.
    /// </summary>
    private static string key = "<ENCRYPTION_KEY>";
    private static byte[] sKey;
    private static byte[] sIV;
    public MyEncrypt()
    {
    }
}
