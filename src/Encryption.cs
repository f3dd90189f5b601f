using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

/// <summary>
/// AES with a static Key and IV, using the AesManaged defaults of CBC mode and PKCS7 padding.
/// Encrypt returns raw bytes, but Decrypt expects Base64 text.
/// </summary>
public class Encryption
{
	static byte[] Key = StringToByteArray("00000000000000000000000000000000");
	/// <summary>
	/// Every 2 hex characters give one byte, so 32 characters yield 16 bytes, one AES block as an
	/// IV needs.
	/// </summary>
	static byte[] IV = StringToByteArray("e47ba4967e82874b7d111522711d6042");

	/// <summary>
	/// Encrypts a string to a byte array.
	/// </summary>
	public static byte[] EncryptStringToBytes(string plainText)
	{
		// Check arguments.
		if (plainText == null || plainText.Length <= 0)
		{
			// An empty string is rejected too, with the same exception.
			throw new ArgumentNullException("plainText");
		}
		if (Key == null || Key.Length <= 0)
		{
			throw new ArgumentNullException("Key");
		}
		if (IV == null || IV.Length <= 0)
		{
			throw new ArgumentNullException("Key");
		}
		byte[] encrypted;
		
		// Create an AesManaged object
		// with the specified key and IV.
		using (AesManaged aesAlg = new AesManaged())
		{
			aesAlg.Key = Key;
			aesAlg.IV = IV;	
			
			ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
			
			using (MemoryStream msEncrypt = new MemoryStream())
			{
				using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
				{
					using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
					{
						//Write all data to the stream.
						swEncrypt.Write(plainText);
					}
					// This is read only after the StreamWriter is disposed. Disposing it closes
					// the CryptoStream, which writes the final padded block; reading earlier would
					// lose that block.
					encrypted = msEncrypt.ToArray();
				}
			}
		}
		
		// Return the encrypted bytes from the memory stream.
		return encrypted;			
	}

	/// <summary>
	/// Decrypts a byte array to string with CBC mode on base64 input.
	/// </summary>
	public static string DecryptStringFromBytes(string encryptedText)
	{
		// Invalid Base64 throws FormatException before any of the checks below run.
		byte[] cipherText = Convert.FromBase64String(encryptedText);
		// Check arguments.
		if (cipherText == null || cipherText.Length <= 0)
		{
			throw new ArgumentNullException("cipherText");
		}
		if (Key == null || Key.Length <= 0)
		{
			throw new ArgumentNullException("Key");
		}
		if (IV == null || IV.Length <= 0)
		{
			throw new ArgumentNullException("Key");
		}
		
		// Declare the string used to hold
		// the decrypted text.
		string plaintext = null;
		
		// Create an AesManaged object
		// with the specified key and IV.
		using (AesManaged aesAlg = new AesManaged())
		{
			aesAlg.Key = Key;
			aesAlg.IV = IV;
			
			// Create a decryptor to perform the stream transform.
			ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
			
			// Create the streams used for decryption.
			using (MemoryStream msDecrypt = new MemoryStream(cipherText))
			{
				using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
				{
					// StreamReader's default UTF-8 matches StreamWriter's default in
					// EncryptStringToBytes.
					using (StreamReader srDecrypt = new StreamReader(csDecrypt))
					{
						// Read the decrypted bytes from the decrypting stream
						// and place them in a string.
						plaintext = srDecrypt.ReadToEnd();
					}
				}
			}
		}
		return plaintext;
	}

	/// <summary>
	/// The hex string must have an even length. Otherwise the last Substring(x, 2) throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	public static byte[] StringToByteArray(string hex) {
		return Enumerable.Range(0, hex.Length)
            .Where(x => x % 2 == 0)
            .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
            .ToArray();
	}
}
