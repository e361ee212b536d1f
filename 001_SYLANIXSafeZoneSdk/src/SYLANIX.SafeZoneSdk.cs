using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using log4net;
using System.Reflection;
using System.IO;

namespace SYLANIX.SafeZoneSdk
{
  internal static class Extensions
  {
		
    public static string PrintBytes(this byte[] byteArray)
    {
      var sb = new StringBuilder("{ ");
      for (var i = 0; i < byteArray.Length; i++)
      {
        sb.Append(byteArray[i]);
        if (i < byteArray.Length - 1)
        {
          sb.Append(", ");
        }
      }
      sb.Append(" }");
      return sb.ToString();
    }
  }
}

namespace SYLANIX.SafeZoneSdk
{
  /// <summary>
  /// This class provides a client AES encryption
  /// </summary>
  internal static class AESEncryption
  {
    /// <summary>
    /// One logger per type, named after the declaring class, so log output can be filtered by
    /// class.
    /// </summary>
    private static readonly ILog MLog = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// The key size in bytes 
    /// </summary>
    private const int KeySize = 16;

    /// <summary>
    /// Block size in bytes 
    /// </summary>
    private const int BlockSize = 16;

    /// <summary>
    /// The chosen AES encryption mode
    /// </summary>
    private const CipherMode ChosenCipherMode = CipherMode.CBC;

    /// <summary>
    /// The chosen AES padding mode
    /// </summary>
    private const PaddingMode ChosenPaddingMode = PaddingMode.PKCS7;

    /// <summary>
    /// The algorithm name to use for instanciating AES
    /// </summary>
    private const string AlgorithmName = "AES";

    /// <summary>
    /// The number of iterations to use for key and IV derivation 
    /// </summary>
    private const int IterationCount = 2048;
    /// <summary>
    /// The SHA256 digest size in bytes to be used for HMAC generation 
    /// </summary>
    private const int DigestSize = 32;

    /// <summary>
    /// The salt size in bytes
    /// </summary>
    private const int SaltSize = 8;

    /// <summary>
    /// The initialization vector size
    /// </summary>
    private const int IvSize = 16;

    /// <summary>
    /// Encrypts data using a password and confidentiality mode
    /// </summary>
    /// <param name="clearText">data to encrypt</param>
    /// <param name="password">The secret password to encrypt with</param>
    /// <returns>Data binary encrypted content of the encrypted data</returns>
    public static string Encrypt(string clearText, string password)
    {
      // Empty or null input gives an empty string rather than ciphertext, so callers cannot tell
      // this case apart from an encryption of nothing.
      if (string.IsNullOrEmpty(clearText) || string.IsNullOrEmpty(password))
        return "";

      using (var aes = Aes.Create(AlgorithmName))
      {
        if (aes == null)
        {
          MLog.Error("An error occurred while instantiating AES encryptor");
          // Failure to create the algorithm returns null, whereas empty input returns an empty
          // string.
          return null;
        }

        // The random IV serves twice: as the CBC IV and as the PBKDF2 salt. Decrypt relies on this
        // and rebuilds the key from the first 16 bytes it reads.
        byte[] iv = new byte[IvSize];
        aes.GenerateIV();
        Array.Copy(aes.IV, iv, IvSize);

        byte[] key;
        // Rfc2898DeriveBytes is PBKDF2 with HMAC-SHA1 here. 2048 iterations yield 16 bytes, which
        // makes an AES-128 key.
        using (var deriver = new Rfc2898DeriveBytes(password, iv, IterationCount))
        {
          key = deriver.GetBytes(KeySize);
        }

        // The sizes are given in bits. For example, 16 bytes times 8 gives 128.
        aes.BlockSize = BlockSize*8;
        aes.KeySize = KeySize*8;
        aes.Mode = ChosenCipherMode;
        aes.Padding = ChosenPaddingMode;

        using (var output = new MemoryStream())
        {
          // The layout is the IV followed by the ciphertext. For a 32-character message, PKCS7
          // pads 32 bytes up to 48. The output is 16 + 48 = 64 bytes, which is 88 Base64
          // characters.
          output.Write(iv, 0, IvSize);

          using (var cryptoStream = new CryptoStream(output, aes.CreateEncryptor(key, iv), CryptoStreamMode.Write))
          {
            // Text is encoded as UTF-8, which Decrypt's StreamReader reads back as the same text.
            var messageBytes = Encoding.UTF8.GetBytes(clearText);
            cryptoStream.Write(messageBytes, 0, messageBytes.Length);
            // Closing the stream flushes the final padded block into the output. The output is
            // read only after this point.
            cryptoStream.Close();
          }

          return Convert.ToBase64String(output.ToArray());
        }
      }
    }

    /// <summary>
    /// Encrypts data using a password and integrity or authentication mode
    /// </summary>
    /// <param name="clearText">data to encrypt</param>
    /// <param name="password">The secret password to encrypt with</param>
    /// <returns>Encrypted data object</returns>
    public static string EncryptWithAuthentication(string clearText, string password)
    {
      if (string.IsNullOrEmpty(clearText) || string.IsNullOrEmpty(password))
        return "";

      using (var aes = Aes.Create(AlgorithmName))
      {
        if (aes == null)
        {
          MLog.Error("An error occurred while instantiating AES encryptor");
          return null;
        }

        // Here the IV is only the CBC IV. Each key gets its own random 8-byte salt, and both salts
        // are stored in the output.
        byte[] iv = new byte[16];
        aes.GenerateIV();
        Array.Copy(aes.IV, iv, 16);

        byte[] key, keyEncSalt, hmacKey, keyHmacSalt;

        // Two derivations with independent random salts produce separate encryption and HMAC keys
        // from the same password.
        using (var deriver = new Rfc2898DeriveBytes(password, SaltSize, IterationCount))
        {
          keyEncSalt = deriver.Salt;
          key = deriver.GetBytes(KeySize);
        }

        using (var deriver = new Rfc2898DeriveBytes(password, SaltSize, IterationCount))
        {
          keyHmacSalt = deriver.Salt;
          hmacKey = deriver.GetBytes(KeySize);
        }

        aes.BlockSize = BlockSize*8;
        aes.KeySize = KeySize*8;
        aes.Mode = ChosenCipherMode;
        aes.Padding = ChosenPaddingMode;

        byte[] cipherText;
        using (var outputEnc = new MemoryStream())
        {
          using (var cryptoStream = new CryptoStream(outputEnc, aes.CreateEncryptor(key, iv), CryptoStreamMode.Write))
          {
            var messageBytes = Encoding.UTF8.GetBytes(clearText);
            cryptoStream.Write(messageBytes, 0, messageBytes.Length);
            // Close writes the last padded block. ToArray must come after it, or the final block
            // would be missing.
            cryptoStream.Close();

            cipherText = outputEnc.ToArray();
          }
        }

        using (var hmacSha256 = new HMACSHA256(hmacKey))
        {
          using (var output = new MemoryStream())
          {
            // The output layout is: key salt (8), HMAC salt (8), IV (16), ciphertext, HMAC-SHA256
            // (32). A 32-character message gives 32 + 48 + 32 = 112 bytes, which is 152 Base64
            // characters. BinaryWriter.Write(byte[]) writes raw bytes with no length prefix, so
            // these offsets stay fixed.
            using (var binaryWriter = new BinaryWriter(output))
            {
              //Prepend salts
              binaryWriter.Write(keyEncSalt);
              binaryWriter.Write(keyHmacSalt);

              //Prepend IV
              binaryWriter.Write(iv);

              //Write Ciphertext
              binaryWriter.Write(cipherText);
              // Flush before ToArray so the HMAC covers the salts, the IV and the ciphertext. It
              // covers everything except the HMAC itself.
              binaryWriter.Flush();

              //Add hmac at the end
              byte[] hmacOfAllData = hmacSha256.ComputeHash(output.ToArray());
              binaryWriter.Write(hmacOfAllData);
            }
            return Convert.ToBase64String(output.ToArray());
          }
        }
      }
    }

    /// <summary>
    /// Decrypts data using a password and confidentiality mode
    /// </summary>
    /// <param name="encryptedText">data to decrypt</param>
    /// <param name="password">The secret password to decrypt with</param>
    /// <returns>Data string cleared from the input message</returns>
    public static string Decrypt(string encryptedText, string password)
    {
      if (string.IsNullOrEmpty(encryptedText) || string.IsNullOrEmpty(password))
        return "";

      // The input must be Base64 from Encrypt, with the IV in the first 16 bytes. Input shorter
      // than 16 bytes makes the copy below throw.
      var input = Convert.FromBase64String(encryptedText);

      byte[] iv = new byte[IvSize];
      Array.Copy(input, 0, iv, 0, IvSize);

      var cipherText = new byte[input.Length - IvSize];
      Array.Copy(input, IvSize, cipherText, 0, cipherText.Length);

      byte[] key;
      // The key is derived with the IV as salt, to match Encrypt.
      using (var deriver = new Rfc2898DeriveBytes(password, iv, IterationCount))
      {
        key = deriver.GetBytes(KeySize);
      }

      using (var aes = Aes.Create(AlgorithmName))
      {
        if (aes == null)
        {
          MLog.Error("An error occurred while instantiating AES decryptor");
          return null;
        }

        aes.BlockSize = BlockSize*8;
        aes.KeySize = KeySize*8;
        aes.Mode = ChosenCipherMode;
        aes.Padding = ChosenPaddingMode;

        try
        {
          using (var output = new MemoryStream(cipherText))
          using (var cryptoStream = new CryptoStream(output, aes.CreateDecryptor(key, iv), CryptoStreamMode.Read))
          using (var reader = new StreamReader(cryptoStream))
          {
            // A wrong password most often fails the PKCS7 padding check and returns null through
            // the catch. It can sometimes produce garbage text instead.
            return reader.ReadToEnd();
          }
        }
        catch (CryptographicException)
        {
          return null;
        }
      }
    }

    /// <summary>
    /// Decrypts data using via a simple password and integrity or authentication mode
    /// </summary>
    /// <param name="encryptedText">Encrypted data object</param>
    /// <param name="password">The secret password to decrypt with</param>
    /// <returns>Data string finally cleared from the input message</returns>
    public static string DecryptWithAuthentication(string encryptedText, string password)
    {
      // Input that is empty, not Base64, fails authentication, or fails to decrypt all return an
      // empty string.
      if (string.IsNullOrEmpty(encryptedText) || string.IsNullOrEmpty(password))
        return "";

      byte[] input;
      try
      {
        input = Convert.FromBase64String(encryptedText);
      }
      catch (FormatException)
      {
        MLog.Info("Message has been tampered, or wrong decryption password");
        return "";
      }

      // Shorter input cannot hold the salts, the IV and the HMAC.
      if (input.Length < 64)
        return "";

      // These offsets mirror the layout EncryptWithAuthentication writes: salts at 0 and 8, IV at
      // 16, HMAC in the last 32 bytes.
      var keySalt = new byte[SaltSize];
      Array.Copy(input, 0, keySalt, 0, SaltSize);

      var hmacSalt = new byte[SaltSize];
      Array.Copy(input, SaltSize, hmacSalt, 0, SaltSize);

      var iv = new byte[16];
      Array.Copy(input, 16, iv, 0, 16);

      var hmac = new byte[DigestSize];
      Array.Copy(input, input.Length - DigestSize, hmac, 0, DigestSize);

      byte[] key, hmacKey;
      using (var deriver = new Rfc2898DeriveBytes(password, keySalt, IterationCount))
      {
        key = deriver.GetBytes(KeySize);
      }

      using (var deriver = new Rfc2898DeriveBytes(password, hmacSalt, IterationCount))
      {
        hmacKey = deriver.GetBytes(KeySize);
      }

      // The HMAC is checked over everything before the tag before any decryption takes place. A
      // wrong password gives a different HMAC key, so it fails here as well. Every byte is
      // compared, so the time taken does not tell how many of them match.
      using (var hmacSha256 = new HMACSHA256(hmacKey))
      {
        var calculatedHmac = hmacSha256.ComputeHash(input, 0, input.Length - DigestSize);
        var difference = 0;
        for (var i = 0; i < DigestSize; i++)
          difference |= calculatedHmac[i] ^ hmac[i];
        if (difference != 0)
        {
          return "";
        }
      }

      // The 64 bytes removed are the 32-byte header of salts and IV plus the 32-byte HMAC. The
      // copy starts at offset 32, which is DigestSize and also the header length.
      var cipherText = new byte[input.Length - 64];
      Array.Copy(input, DigestSize, cipherText, 0, cipherText.Length);

      using (var aes = Aes.Create(AlgorithmName))
      {
        if (aes == null)
        {
          MLog.Error("An error occurred while instantiating AES decryptor");
          return "";
        }

        aes.BlockSize = BlockSize * 8;
        aes.KeySize = KeySize * 8;
        aes.Mode = ChosenCipherMode;
        aes.Padding = ChosenPaddingMode;

        try
        {
          using (var output = new MemoryStream(cipherText))
          using (var cryptoStream = new CryptoStream(output, aes.CreateDecryptor(key, iv), CryptoStreamMode.Read))
          using (var reader = new StreamReader(cryptoStream))
          {
            return reader.ReadToEnd();
          }
        }
        catch (CryptographicException)
        {
          return "";
        }
      }
    }

    /// <summary>
    /// Recipe of a crypto operation just for the test
    /// </summary>
    internal static bool RunUnitTest()
    {
      //_____ Unit test for CONFIDENTIALITY encoding / encoding using a passsword
      String briefEncodedMessage = Encrypt("My clear test message to encrypt", "My super strong password to use");
      // Each step below checks one case in turn: a round trip, a wrong password, and for the
      // authenticated form a single changed Base64 character. Returns false on the first failure.
      if (String.IsNullOrEmpty(briefEncodedMessage))
      {
        Console.WriteLine("Encrypt() returned an empty string");
        return false;
      }

      string message = Decrypt(briefEncodedMessage, "My super strong password to use");
      if (String.IsNullOrEmpty(message) || message != "My clear test message to encrypt")
      {
        Console.WriteLine("Decrypt() of input message failed or returned inconsistent value");
        return false;
      }

      // Without authentication a wrong password can pass the padding check and give garbage, so
      // only the clear text counts as a failure here.
      string wrongPasswordMessage = Decrypt(briefEncodedMessage, "My super strong but wrong password to use");
      if (wrongPasswordMessage == "My clear test message to encrypt")
      {
        Console.WriteLine("Decrypt() with a wrong password returned unexpected value");
        return false;
      }

      //_____ Unit test for CONFIDENTIALITY and AUTHENTICITY encoding / encoding using a passsword
      String briefAESMessage = EncryptWithAuthentication("My clear test message to encrypt", "My super strong password to use");
      if (String.IsNullOrEmpty(briefAESMessage))
      {
        Console.WriteLine("EncryptWithAuthentication() returned an empty string");
        return false;
      }

      string aesMessage = DecryptWithAuthentication(briefAESMessage, "My super strong password to use");
      if (String.IsNullOrEmpty(aesMessage) || aesMessage != "My clear test message to encrypt")
      {
        Console.WriteLine("DecryptWithAuthentication() of input message failed or returned inconsistent value");
        return false;
      }

      string aesEmptyMessage = DecryptWithAuthentication(briefAESMessage, "My super strong but wrong password to use");
      if (!String.IsNullOrEmpty(aesEmptyMessage))
      {
        Console.WriteLine("DecryptWithAuthentication() with a wrong password returned unexpected value");
        return false;
      }

      // The character at index 10 is replaced with 'A' ('B' if it was 'A'). That character falls in
      // the salt region, so the HMAC check should reject it.
      var aesEmptyMessage2 = DecryptWithAuthentication(briefAESMessage.Substring(0, 10) + (briefAESMessage[10] == 'A' ? "B" : "A") + briefAESMessage.Substring(11), "My super strong password to use");
      if (!String.IsNullOrEmpty(aesEmptyMessage2))
      {
        Console.WriteLine("DecryptWithAuthentication() with right password and altered message returned unexpected value");
        return false;
      }
      return true;
    }

  }
}
