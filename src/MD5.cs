/*
 * Hashes a string's UTF-8 bytes with MD5 and returns the 16-byte digest as 32 lowercase hex
 * digits.
 */
using UnityEngine;
using System.Text;
using System.Security.Cryptography;

public class MD5
{
    public MD5()
    {
    }

    public static string MD5Sum(string strToHash)
    {
        UTF8Encoding encoder = new UTF8Encoding();
        byte[] textToHash = encoder.GetBytes(strToHash);
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] result = md5.ComputeHash(textToHash);
        string hex = string.Empty;

        for (int i = 0; i < result.Length; i++)
        {
            // Each byte becomes two digits, and the padding makes a byte like 0x0A come out as
            // "0a" rather than "a".
            hex += System.Convert.ToString(result[i], 16).PadLeft(2, '0');
        }
        return hex.PadLeft(32, '0');
    }
}
