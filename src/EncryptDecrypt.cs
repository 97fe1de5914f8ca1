using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Reversible XOR scrambling of a string with a repeating key, carried as Base64 text.
/// </summary>
public class EncryptDecrypt
{
	public EncryptDecrypt ()
	{
	}

	/// <summary>
	/// Encrypt the specified value and key.
	/// </summary>
	/// <param name='value'>
	/// If set to <c>null</c> or empty an <see cref="System.String.Empty" />.
	/// </param>
	/// <param name='key'>
	/// If set to <c>null</c> or empty an <see cref="System.String.Empty" />.
	/// </param>
	public static string Encrypt(string value, string key) {
		if (string.IsNullOrEmpty(value)) {
			return string.Empty;
		}
		if (string.IsNullOrEmpty(key)) {
			return string.Empty;
		}

		int keyLength = key.Length;
		int valueLength = value.Length;
		char[] output = new char[valueLength];

		for (int i = 0; i < valueLength; i++) {
			// The key repeats cyclically: with a 3-char key, value index 4 uses key index 1.
			output[i] = (char)(value[i] ^ key[i % keyLength]);
		}

		// XOR can yield chars that are not valid text (for example lone surrogates), which UTF-8
		// encoding may replace, so Decrypt is only exact when every result is valid.
		byte[] bytes = System.Text.Encoding.UTF8.GetBytes(output);
		return System.Convert.ToBase64String(bytes);
	}
	
	/// <summary>
	/// Decrypt the specified value and key.
	/// </summary>
	/// <param name='encrypted'>
	/// If it decodes to an empty value an <see cref="System.String.Empty" />.
	/// </param>
	/// <param name='key'>
	/// If set to <c>null</c> or empty an <see cref="System.String.Empty" />.
	/// </param>
	public static string Decrypt(string encrypted, string key) {

		// Throws FormatException on text that is not valid Base64 and ArgumentNullException on
		// null.
		byte[] bytes = System.Convert.FromBase64String(encrypted);
		string value = System.Text.Encoding.UTF8.GetString(bytes);

		if (string.IsNullOrEmpty(value)) {
			return string.Empty;
		}
		if (string.IsNullOrEmpty(key)) {
			return string.Empty;
		}
		
		int keyLength = key.Length;
		int valueLength = value.Length;
		char[] output = new char[valueLength];
		
		for (int i = 0; i < valueLength; i++) {
			// XOR with the same key char undoes Encrypt, so the same key must be used on both
			// sides.
			output[i] = (char)(value[i] ^ key[i % keyLength]);
		}
		
		return new string(output);
	}
}
