/*
 * Encrypts and decrypts strings with Rijndael/AES using a fixed key. Text is UTF-8 encoded,
 * encrypted in ECB mode with PKCS7 padding and returned as Base64; Decrypt reverses each step and
 * only works on output made with the same key, mode and padding.
 */
using System;
using System.Security.Cryptography;
using System.Text;

public class EasyEncryption
{
    private static string Key = "REPLACE_WITH_32_CHAR_SECRET_KEY!";

    /// <summary>
    /// Encrypt the specified value.
    /// </summary>
    /// <param name="toE">Value.</param>
    public static string Encrypt(string toE)
    {
        byte[] keyArray = UTF8Encoding.UTF8.GetBytes(Key);
        var rDel = new RijndaelManaged();
        // The key's UTF-8 byte length sets the key size and must be 16, 24 or 32 bytes, or this
        // assignment throws.
        rDel.Key = keyArray;
        rDel.Mode = CipherMode.ECB;
        rDel.Padding = PaddingMode.PKCS7;

        ICryptoTransform cTransform = rDel.CreateEncryptor();
        byte[] resultArray = UTF8Encoding.UTF8.GetBytes(toE);
        // ECB uses no IV, so equal input always gives equal output. PKCS7 pads to whole 16-byte
        // blocks: a 5-byte string becomes one block, or 24 Base64 characters.
        byte[] enResultArry = cTransform.TransformFinalBlock(resultArray, 0,
            resultArray.Length);
        return Convert.ToBase64String(enResultArry, 0, enResultArry.Length);
    }

    /// <summary>
    /// decrypt the specified value.
    /// </summary>
    /// <param name="toD">Value.</param>
    public static string Decrypt(string toD)
    {
        byte[] keyArray = UTF8Encoding.UTF8.GetBytes(Key);
        var rDel = new RijndaelManaged();
        rDel.Key = keyArray;
        rDel.Mode = CipherMode.ECB;
        rDel.Padding = PaddingMode.PKCS7;

        ICryptoTransform cTransform = rDel.CreateDecryptor();
        byte[] resultArray = Convert.FromBase64String(toD);
        byte[] deResultArry = cTransform.TransformFinalBlock(resultArray, 0,
            resultArray.Length);
        return Encoding.UTF8.GetString(deResultArry);
    }
}
