/*
 * Declares the platform CryptoAPI entry points in coredll.dll, plus the flags and algorithm ids
 * that FileEncryptor and StreamEncryptor pass to them. A caller acquires a provider context,
 * creates a hash and feeds it the key bytes. It then derives a session key from that hash and runs
 * Encrypt or Decrypt chunk by chunk. Afterwards it destroys the key, then the hash, then releases
 * the context. Every import sets SetLastError, so after a false return the caller can read the
 * error with Marshal.GetLastWin32Error.
 */
using System.Runtime.InteropServices;

namespace CryptoApi
{
	public class CryptoApi2
	{	
		/// <summary>
		/// The private constructor keeps the class from being instantiated, since it holds only
		/// constants and static imports.
		/// </summary>
		private CryptoApi2() {}
	
		public const int ProviderRsaFull = 1;
		public const uint VerifyContextFlag = 0xF0000000;
		public const uint ContextKeysetFlag = 0x00000008;
		public const uint NewKeysetFlag = 0x00000008;
		public const uint ExportableFlag = 0x00000001;
		public const uint UserProtectedFlag = 0x00000002;
		private const uint AlgClassHash = 0x00008000;
		private const uint AlgClassDataEncrypt = 0x00006000;
		private const uint AlgTypeAny = 0x00000000;
		private const uint AlgTypeBlock = 0x00000600;
		private const uint AlgSidMd5 = 3;
		private const uint AlgSidRc2 = 2;
		/// <summary>
		/// Each algorithm id is built by OR-ing class, type and sub-id: 0x8000 | 0x0 | 3 gives
		/// 0x8003 here, and the RC2 id below is 0x6000 | 0x600 | 2, which is 0x6602.
		/// </summary>
		public const uint Md5HashAlgorithm = AlgClassHash | AlgTypeAny | AlgSidMd5;
		public const uint Rc2KeyAlgorithm = AlgClassDataEncrypt | AlgTypeBlock | AlgSidRc2;
		
		[DllImport("coredll.dll", EntryPoint="CryptAcquireContext", SetLastError=true)]
		public static extern bool AcquireContext(
			out uint phProv,
			string szContainer,
			string szProvider,
			uint dwProvType,
			uint dwFlags);
		
		[DllImport("coredll.dll", EntryPoint="CryptCreateHash", SetLastError=true)]
		public static extern bool CreateHash(
			uint hProv,
			uint Algid,
			uint hKey,
			uint dwFlags,
			out uint phHash);
			
		[DllImport("coredll.dll", EntryPoint="CryptHashData", SetLastError=true)]
		public static extern bool HashData(
			uint hHash,
			byte[] pbData,
			uint dwDataLen,
			uint dwFlags);
			
		[DllImport("coredll.dll", EntryPoint="CryptDeriveKey", SetLastError=true)]
		public static extern bool DeriveKey(
			uint hProv,
			uint Algid,
			uint hBaseData,
			uint dwFlags,
			out uint phKey);

		/// <summary>
		/// dwBufLen is the full capacity of pbData. pdwDataLen goes in as the plaintext length and
		/// comes back as the ciphertext length, which can grow by padding when Final is set.
		/// </summary>
		[DllImport("coredll.dll", EntryPoint="CryptEncrypt", SetLastError=true)]
		public static extern bool Encrypt(
			uint hKey,
			uint hHash,
			bool Final,
			uint dwFlags,
			byte[] pbData,
			ref uint pdwDataLen,
			uint dwBufLen);
		
		[DllImport("coredll.dll", EntryPoint="CryptDecrypt", SetLastError=true)]
		public static extern bool Decrypt(
			uint hKey,
			uint hHash,
			bool Final,
			uint dwFlags,
			byte[] pbData,
			ref uint pdwDataLen);
			
		[DllImport("coredll.dll", EntryPoint="CryptDestroyKey", SetLastError=true)]
		public static extern bool DestroyKey(
			uint hKey);
			
		[DllImport("coredll.dll", EntryPoint="CryptDestroyHash", SetLastError=true)]
		public static extern bool DestroyHash(
			uint hHash);
			
		[DllImport("coredll.dll", EntryPoint="CryptReleaseContext", SetLastError=true)]
		public static extern bool ReleaseContext(
			uint hProv,
			uint dwFlags);
	}
}
