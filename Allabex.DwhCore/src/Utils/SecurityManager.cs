/*
 * Turns strings into Base64 DES ciphertext and back, using a key and IV rebuilt from one constant
 * phrase on every call. Encrypt and Decrypt each call makeKey first, so neither depends on an
 * earlier call, and both wrap any failure in ApplicationException. A shared instance is available
 * through Instance, though the constructor is also public.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;

namespace Allabex.DwhCore.Utils
{
  /// <summary>
  /// Класс, реализующий логику шифрования обычных данных.
  /// </summary>
  public class SecurityManager
  {
    public SecurityManager()
    {
    }

    private const string passKey = "PLACEHOLDER_ENCRYPTION_PASS_PHRASE";
    private byte[] symkey;
    private byte[] symIV;
    private DESCryptoServiceProvider dESCryptoServiceProvider = new DESCryptoServiceProvider();
    private static SecurityManager instance;

    /// <summary>
    /// Creates the shared instance lazily on first read and returns the same object afterwards.
    /// </summary>
    public static SecurityManager Instance
    {
      get
      {
        if (instance == null)
        {
          instance = new SecurityManager();
        }
        return instance;
      }
    }

    /// <summary>
    /// Метод, предназначенный для шифрования обычной строки.
    /// </summary>
    /// <param name="decryptedString">Дешифрованная строка.</param>
    /// <returns>Зашифрованная строка.</returns>
    public string Encrypt(string decryptedString)
    {
      try
      {
        byte[] bytsrc = Encoding.UTF8.GetBytes(decryptedString);

        makeKey(passKey);

        // The provider's default mode is CBC with PKCS7 padding, so the output length is the input
        // length rounded up to the next multiple of 8 bytes.
        ICryptoTransform tfEncryptor = dESCryptoServiceProvider.CreateEncryptor(symkey, symIV);

        MemoryStream memoryStream = new MemoryStream();
        CryptoStream cryptoStream = new CryptoStream(memoryStream, tfEncryptor, CryptoStreamMode.Write);
        cryptoStream.Write(bytsrc, 0, bytsrc.Length);
        // Closing the CryptoStream writes the final padded block; reading memoryStream before this
        // would lose the last block.
        cryptoStream.Close();

        return Convert.ToBase64String(memoryStream.ToArray());
      }
      catch (Exception e)
      {
        throw new ApplicationException("Ошибка при шифровке строки.", e);
      }
    }

    /// <summary>
    /// Дешифрование строки.
    /// </summary>
    /// <param name="encryptedString">Зашифрованная строка.</param>
    /// <returns>Дешифрованная строка.</returns>
    public string Decrypt(string encryptedString)
    {
      // Null or empty input returns an empty string without decrypting, so Decrypt(Encrypt(""))
      // and Decrypt(null) both give "".
      if (string.IsNullOrEmpty(encryptedString))
      {
        return "";
      }
      try
      {
        byte[] bytesa = Convert.FromBase64String(encryptedString);

        makeKey(passKey);

        ICryptoTransform tfEncryptor = dESCryptoServiceProvider.CreateDecryptor(symkey, symIV);

        MemoryStream memoryStream = new MemoryStream();
        CryptoStream cryptoStream = new CryptoStream(memoryStream, tfEncryptor, CryptoStreamMode.Write);
        cryptoStream.Write(bytesa, 0, bytesa.Length);
        cryptoStream.Close();

        return Encoding.UTF8.GetString(memoryStream.ToArray());
      }
      catch (Exception e)
      {
        throw new ApplicationException("Ошибка при дешифровке строки.", e);
      }
    }

    private bool makeKey(string phrase)  
    {  
        try  
        {  
            // Each char is cast to byte, keeping only its low 8 bits, so characters above U+00FF
            // lose their high byte.
            char[] phrasechar = phrase.ToCharArray();  
            int phraselength = phrasechar.GetLength(0);  
            byte[] textbyte = new byte[ phraselength ];  

            for (int i = 0; i < phraselength; i++)  
            textbyte[i] = (byte)(phrasechar[i]);  

            symkey = new byte[8];  
            symIV  = new byte[8];  
            SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider();  
            // TransformBlock copies its input block into the output buffer, so symkey gets phrase
            // bytes 0–7 and symIV bytes 8–15; a phrase shorter than 16 characters makes this throw
            // and returns false.
            sha.TransformBlock(textbyte, 0, 8,symkey,0);  
            sha.TransformBlock(textbyte, 8, 8,symIV,0);  
            return true;  
        }  
        catch
        {  
            return false;  
        }  
    }  
  }
}
