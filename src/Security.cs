/*
 * Encrypts strings with an AES key derived from a password, signs and verifies XML documents with
 * enveloped signatures using certificates looked up by thumbprint, and hashes files with SHA-1.
 * encrypt and decrypt derive key and IV the same way, so text encrypted with a password decrypts
 * only with that same password. signXML and verifySignedXMLByThumbprint both find their
 * certificate through getCertificateByThumbprint.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;

using System.Text;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using Serilog;

namespace PeldeRen
{
	public class Security
	{
		/// <summary>
		/// Key and IV come from one PBKDF2 stream, the first 32 bytes as key and the next 16 as IV,
		/// so a given password always gives the same pair. The salt is the password length
		/// formatted with eight decimals under the current culture, for example length 5 gives
		/// 5.00000000 with a period separator. A null pw throws before any argument check. The text
		/// is written with StreamWriter's default UTF-8 encoding.
		/// </summary>
		public static byte[] encrypt(string plainText, string pw)
		{
			byte[] salt = Encoding.ASCII.GetBytes(pw.Length.ToString("F8"));
			Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(pw, salt);
			byte[] k = key.GetBytes(32);
			byte[] IV = key.GetBytes(16);
			if (plainText == null) throw new ArgumentNullException("plainText");
			if (k == null || k.Length == 0) throw new ArgumentNullException("Key");
			if (IV == null || IV.Length == 0) throw new ArgumentNullException("IV");
			MemoryStream msEncrypt = null;
			CryptoStream csEncrypt = null;
			StreamWriter swEncrypt = null;
			RijndaelManaged aes = null;
			try
			{
				// Create an RijndaelManaged object
				// with the specified key and IV.
				aes = new RijndaelManaged();
				aes.Key = k;
				aes.IV = IV;
				// Create an encryptor to perform the stream transform.
				ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

				// Create the streams used for encryption.
				msEncrypt = new MemoryStream();
				csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write);
				swEncrypt = new StreamWriter(csEncrypt);
				//Write all data to the stream.
				swEncrypt.Write(plainText);
			}
			finally
			{
				// Clean things up.

				// Close the streams.
				if (swEncrypt != null)
					swEncrypt.Close();
				// Order matters: closing the writer flushes into the CryptoStream, and closing
				// that writes the final padded block; MemoryStream.ToArray still works after
				// Close, which the return relies on.
				if (csEncrypt != null)
					csEncrypt.Close();
				if (msEncrypt != null)
					msEncrypt.Close();

				// Clear the RijndaelManaged object.
				if (aes != null)
					aes.Clear();
			}

			// Return the encrypted bytes from the memory stream.
			return msEncrypt.ToArray();
		}

		/// <summary>
		/// Mirrors encrypt with the same derivation. A wrong password usually fails the padding
		/// check in ReadToEnd with a CryptographicException, but it can instead yield garbage text.
		/// </summary>
		public static string decrypt(byte[] cipherText, string pw)
		{
			byte[] salt = Encoding.ASCII.GetBytes(pw.Length.ToString("F8"));
			Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(pw, salt);
			byte[] k = key.GetBytes(32);
			byte[] IV = key.GetBytes(16);

			if (cipherText == null || cipherText.Length == 0)
				throw new ArgumentNullException("cipherText");
			if (k == null || k.Length == 0)
				throw new ArgumentNullException("Key");
			if (IV == null || IV.Length == 0)
				throw new ArgumentNullException("IV");

			string plaintext = null;
			MemoryStream msDecrypt = null;
			CryptoStream csDecrypt = null;
			StreamReader srDecrypt = null;
			RijndaelManaged aes = null;
			try
			{
				// Create an RijndaelManaged object
				// with the specified key and IV.
				aes = new RijndaelManaged();
				aes.Key = k;
				aes.IV = IV;

				// Create a decrytor to perform the stream transform.
				ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

				// Create the streams used for decryption.
				msDecrypt = new MemoryStream(cipherText);
				csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read);
				srDecrypt = new StreamReader(csDecrypt);
				// Read the decrypted bytes from the decrypting stream
				// and place them in a string.
				plaintext = srDecrypt.ReadToEnd();
			}
			finally
			{
				// Clean things up.

				// Close the streams.
				if (srDecrypt != null)
					srDecrypt.Close();
				if (csDecrypt != null)
					csDecrypt.Close();
				if (msDecrypt != null)
					msDecrypt.Close();

				// Clear the RijndaelManaged object.
				if (aes != null)
					aes.Clear();
			}

			return plaintext;
		}

		public static bool verifySignedXMLByThumbprint(XmlDocument xmlDoc, string szCertThumbprint)
		{
			X509Certificate2 cert = getCertificateByThumbprint(szCertThumbprint);
			return verifySignedXML(xmlDoc, cert);
		}

		/// <summary>
		/// Requires exactly one element whose qualified name is Signature anywhere in the document,
		/// so a prefixed ds:Signature is not found. Only the signature is checked against the
		/// certificate's public key, not the certificate's own validity.
		/// </summary>
		public static bool verifySignedXML(XmlDocument xmlDoc, X509Certificate2 cert)
		{
			if (cert == null) throw new CryptographicException("Verification failed: No X509 Certificate was supplied.");

			SignedXml signedXml = new SignedXml(xmlDoc);
			// ophalen Signature node
			XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Signature");

			// controle op signature
			if (nodeList.Count <= 0)
				throw new CryptographicException("Verification failed: No Signature was found in the document.");
			if (nodeList.Count >= 2)
				throw new CryptographicException(
					"Verification failed: More that one signature was found for the document.");

			// load signed node
			signedXml.LoadXml((XmlElement) nodeList[0]);
			return signedXml.CheckSignature(cert.PublicKey.Key);
		}

		/// <summary>
		/// Searches the current user's personal store and compares thumbprints case-insensitively;
		/// the first match wins, and no match throws CryptographicException.
		/// </summary>
		public static X509Certificate2 getCertificateByThumbprint(string szCertThumbprint)
		{
			X509Store store = new X509Store(StoreLocation.CurrentUser);
			store.Open(OpenFlags.ReadOnly);

			X509Certificate2Collection certColl = store.Certificates;
			X509Certificate2 cert = null;
			foreach (X509Certificate2 c in certColl)
			{
				Log.Error(c.Subject + " - " + c.Thumbprint);
				if (string.Compare(c.Thumbprint, szCertThumbprint, true) == 0)
				{
					cert = c;
					break;
				}
			}
			if (cert == null)
				throw new CryptographicException("The X.509 certificate could not be found.");

			store.Close();
			return cert;
		}

		/// <summary>
		/// The empty reference URI covers the whole document, and the enveloped transform leaves
		/// the signature element out of the digest, so it can be appended to the root afterwards
		/// and still be checked by verifySignedXML.
		/// </summary>
		public static void signXML(XmlDocument xmlDoc, string szCertThumbprint)
		{
			X509Certificate2 cert = getCertificateByThumbprint(szCertThumbprint);

			SignedXml signedXml = new SignedXml(xmlDoc);
			signedXml.SigningKey = cert.PrivateKey;

			Reference reference = new Reference();
			reference.Uri = "";

			// XmlDsigEnvelopedSignatureTransform defines an enveloping signature.
			XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
			reference.AddTransform(env);

			signedXml.AddReference(reference);
			signedXml.ComputeSignature();
			XmlElement xmlDigitalSignature = signedXml.GetXml();

			xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(xmlDigitalSignature, true));
		}

		/// <summary>
		/// Rewinds the stream to position 0 and hashes it, giving 20 bytes as 40 uppercase hex
		/// characters with the dashes removed.
		/// </summary>
		public static string getFileHash_SHA1(string szFile)
		{
			string hash = "";
			using (FileStream fs = new FileStream(szFile, FileMode.Open, FileAccess.Read))
			{
				byte[] barray = new byte[fs.Length];
				fs.Read(barray, 0, System.Convert.ToInt32(fs.Length));
				using (HashAlgorithm hashAlgorithm = new SHA1Managed())
				{
					fs.Position = 0;
					hash = BitConverter.ToString(hashAlgorithm.ComputeHash(fs)).Replace("-", "");
				}
				fs.Close();
			}
			return hash;
		}
	}
}
