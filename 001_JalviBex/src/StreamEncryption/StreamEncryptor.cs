/*
 * Encrypts a stream or file with a key string into output that FileEncryptor reverses. It takes
 * the MD5 hash of the key's UTF-8 bytes, derives an RC2 session key from it, and encrypts the data
 * in 1000-byte chunks in order. Any failure returns false. The key, hash and provider handles are
 * released in the reverse order of their creation.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using CryptoApi;

namespace StreamEncryption
{
	public class StreamEncryptor
	{
		private const int CHUNK_SIZE = 1000;

		private const int BUFFER_SIZE = CHUNK_SIZE + 8;

		public static bool EncryptStream(Stream UnEncrypted, Stream Encrypted, string key)
		{
			// Encrypt the data
			uint provider = 0;
			uint sessionKey = 0;
			uint hash = 0;
			try
			{
				if(!CryptoApi2.AcquireContext(out provider, "", "", CryptoApi2.ProviderRsaFull, 0))
				{
					int error = Marshal.GetLastWin32Error();
					return false;
				}
				if(!CryptoApi2.CreateHash(provider, CryptoApi2.Md5HashAlgorithm, 0, 0, out hash))
				{
					int error = Marshal.GetLastWin32Error();
					return false;
				}
				byte[] keyData = Encoding.UTF8.GetBytes(key);
				if(!CryptoApi2.HashData(hash, keyData, (uint)keyData.Length, 0))
				{
					int error = Marshal.GetLastWin32Error();
					return false;
				}
				if(!CryptoApi2.DeriveKey(provider, CryptoApi2.Rc2KeyAlgorithm, hash, 0, out sessionKey))
				{
					int error = Marshal.GetLastWin32Error();
					return false;
				}

				// Always starts from the beginning of the source, so the source must be seekable.
				// An empty source writes nothing and still returns true.
				UnEncrypted.Position = 0;

				bool finished;
				byte[] buffer = new byte[BUFFER_SIZE];
				uint nlen;
				do
				{
					nlen = (uint)UnEncrypted.Read(buffer, 0, CHUNK_SIZE);
					if (nlen == 0) break;
					finished = (UnEncrypted.Position == UnEncrypted.Length);
		
					// Non-final 1000-byte chunks stay 1000 bytes, since 1000 is a multiple of the
					// 8-byte RC2 block. The final chunk is padded to the next block boundary, so a
					// 1000-byte last chunk becomes 1008, which is why the buffer holds 8 spare
					// bytes.
					if(!CryptoApi2.Encrypt(sessionKey, 0, finished, 0, buffer, ref nlen, BUFFER_SIZE))
					{
						int error = Marshal.GetLastWin32Error();
						return false;
					}
					Encrypted.Write(buffer, 0, (int)nlen);
				}
				while (!finished);
			}
			catch(Exception)
			{
				return false;
			}
			finally
			{
				if (sessionKey != 0) CryptoApi2.DestroyKey(sessionKey);
				if (hash != 0) CryptoApi2.DestroyHash(hash);
				if (provider != 0) CryptoApi2.ReleaseContext(provider, 0);
			}
			
			return true;
		}

		public static bool EncryptFile(string source, string target, string key)
		{
			FileStream srcFile = null, tgtFile = null;

			try
			{
				srcFile = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read);
				// The target is created or truncated, and both files are closed in finally whether
				// or not encryption succeeds.
				tgtFile = new FileStream(target, FileMode.Create, FileAccess.Write, FileShare.None);
				if (!EncryptStream(srcFile, tgtFile, key)) return false;
			}
			catch(Exception)
			{
				return false;
			}
			finally
			{	
				if(srcFile != null) srcFile.Close();
				if(tgtFile != null) tgtFile.Close();
			}

			return true;
		}
	}
}
