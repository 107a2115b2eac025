using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class HighScoreShare : MonoBehaviour
{
    // AES (CBC, PKCS7) with the caller's key and IV, as Base64: the score server's form format
    public static string EncryptString(string plainText, byte[] key, byte[] iv)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = key;
            byte[] encrypted = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), iv, PaddingMode.PKCS7);
            return Convert.ToBase64String(encrypted);
        }
    }
}
