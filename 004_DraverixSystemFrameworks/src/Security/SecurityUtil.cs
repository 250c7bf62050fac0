/*
 * Encrypts and decrypts strings with TripleDES in ECB mode, with the key derived from the MD5 hash
 * of the key text wrapped in fixed marks. Ciphertext is carried as Base64, and the one-argument
 * overloads use SecurityKey. DecryptString reverses EncryptString only when given the same key
 * text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Draverix.SystemFrameworks.Security
{
	/// <summary>
	/// Summary description for SecurityUtil.
	/// </summary>
	public class SecurityUtil
	{ 
		public static string SecurityKey 
		{ 
			get 
			{ 
				return "<SECURITY_KEY>";
			} 
		}

		public static string EncryptString(string Plaintext) 
		{
			return EncryptString(Plaintext, SecurityKey);
		}

		public static string EncryptString(string Plaintext, string key)
		{

			TripleDESCryptoServiceProvider TripleCSP = new TripleDESCryptoServiceProvider(); 
			MD5CryptoServiceProvider      MyMD5Csp  = new MD5CryptoServiceProvider();

			// MD5 yields 16 bytes, which is a valid two-key TripleDES key size.
			TripleCSP.Key =  MyMD5Csp.ComputeHash(Encoding.ASCII.GetBytes("$#" + key + "&*"));
			TripleCSP.Mode = CipherMode.ECB;
      
			ICryptoTransform Encryptor = TripleCSP.CreateEncryptor();
			byte[] Buffer = Encoding.UTF8.GetBytes(Plaintext);
			// The default PKCS7 padding fills each block, so 5 UTF-8 bytes become 8 cipher bytes,
			// or 12 Base64 characters.
			return Convert.ToBase64String(Encryptor.TransformFinalBlock(Buffer, 0, Buffer.Length));
		}

		public static string EncryptStringMD5(string Plaintext)
		{

			MD5CryptoServiceProvider MyMD5Csp  = new MD5CryptoServiceProvider();

			byte[] Buffer = Encoding.ASCII.GetBytes(Plaintext);
			// The hash is always 16 bytes, so the result is always 24 Base64 characters.
			return Convert.ToBase64String(MyMD5Csp.ComputeHash(Buffer));
		}

		public static string DecryptString(string base64Text) 
		{
			return DecryptString(base64Text, SecurityKey);
		}

		public static string DecryptString(string base64Text, string key) 
		{

			TripleDESCryptoServiceProvider TripleCSP = new TripleDESCryptoServiceProvider(); 
			MD5CryptoServiceProvider      MyMD5Csp  = new MD5CryptoServiceProvider();

			TripleCSP.Key =  MyMD5Csp.ComputeHash(Encoding.ASCII.GetBytes("$#" + key + "&*"));
			TripleCSP.Mode = CipherMode.ECB;
      
			ICryptoTransform Decryptor = TripleCSP.CreateDecryptor();  
			byte[] Buffer = Convert.FromBase64String(base64Text);
			return Encoding.UTF8.GetString(Decryptor.TransformFinalBlock(Buffer, 0, Buffer.Length));
		}
	}
}
