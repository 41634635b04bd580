/*
 * Wraps a native AES library behind static methods that share one session held in static fields.
 * Init stores the file name, password and mode, then opens the native stream with "rb" or "wb".
 * After that, Encrypt writes plaintext, or Decrypt returns one line per call until DecryptEOF
 * reports true, and Close ends the session. Most native calls are followed by CheckError, which
 * turns the library's last-error text into an exception. DecryptFileToBuffer and GetKey take their
 * own file, offset and key path, and do not read the session fields.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace Bratalin.Crypto
{
	public class AESCrypto
	{
		#region DLL Imports

		internal const string dllPath = ".\\AESCrypto.dll";
		[DllImport(dllPath, CallingConvention=CallingConvention.Cdecl)]
		public static extern void AESGetKey(string p_sEncryptedFilePath, int p_nOffset, string p_sPrivKeyPath, [MarshalAs(UnmanagedType.LPStr)] StringBuilder r_sKey);
		
		[DllImport(dllPath, CallingConvention=CallingConvention.Cdecl)]
		public static extern int AESDecryptFileToBuffer(string p_sEncryptedFilePath, int p_nOffset, string p_sPrivKeyPath, 
														[MarshalAs(UnmanagedType.LPStr)]StringBuilder r_sPlainText, bool p_bIsAtualKey);

		[DllImport(dllPath, CallingConvention=CallingConvention.Cdecl)]
		public static extern void AESInit(string p_sFileName, string p_sMode, string p_sPassword);

		[DllImport(dllPath, CallingConvention=CallingConvention.Cdecl)]
		private static extern void AESClose();

		[DllImport(dllPath, CallingConvention=CallingConvention.Cdecl)]
		private static extern void AESeof(ref int p_nEOF);

		[DllImport(dllPath, CallingConvention=CallingConvention.Cdecl)]
		private static extern void AESGetLastError([MarshalAs(UnmanagedType.LPStr)] StringBuilder r_sError); 		

		[DllImport(dllPath, CallingConvention=CallingConvention.Cdecl)]
		private static extern int AESWrite(string p_sTest); 		

		[DllImport(dllPath, CallingConvention=CallingConvention.Cdecl)]
		private static extern int AESReadLine([MarshalAs(UnmanagedType.LPStr)] StringBuilder r_sPlainText);

		#endregion

		private static string m_sError = "";
		private static string m_sPassword = "";
		private static string	m_sFileName = "";
		/// <summary>
		/// The default is Read, so Encrypt throws if Init has not been called, while Decrypt passes
		/// its mode check.
		/// </summary>
		private static FileMode	m_oMode = FileMode.Read;

		public static void Init(string p_sFilename, string p_sPassword, FileMode p_oFileMode)
		{
			m_oMode      = p_oFileMode;
			m_sPassword  = p_sPassword;
			m_sFileName = p_sFilename;
			// The fields are assigned first because GetMode reads m_oMode to build the mode string
			// passed to the native call.
			AESInit(m_sFileName, GetMode(), m_sPassword);
			CheckError();
		}

		public static void Encrypt(string p_sPlainText)
		{
			if (m_oMode == FileMode.Read)
				throw new Exception("AESCrypto has been initialized with an invalid FileMode.");

			AESWrite(p_sPlainText);
			CheckError();
		}
		
		public static string Decrypt()
		{
			if (m_oMode == FileMode.Write)
				throw new Exception("AESCrypto has been initialized with an invalid FileMode.");

			// The buffer capacity comes from BufferSize.Plaintext, which is 32014 characters.
			StringBuilder sPlainText = new StringBuilder((int)BufferSize.Plaintext);
			AESReadLine(sPlainText);
			CheckError();
			return sPlainText.ToString();
		}

		public static void Close()
		{
			AESClose();
		}

		public static bool DecryptEOF()
		{
			int eof = 0;
			AESeof(ref eof); 
			// Any nonzero value the library writes counts as end of file.
			return (((eof==0) ? false : true));
		}

		public static string DecryptFileToBuffer(string p_sEncryptedFile, int p_nOffset, string p_keyPath)
		{
			FileInfo info = new FileInfo(p_sEncryptedFile);
			// The capacity is the encrypted file's size in bytes, and Convert.ToInt32 throws
			// OverflowException above int.MaxValue.
			StringBuilder builder = new StringBuilder(Convert.ToInt32(info.Length));
			int length = AESDecryptFileToBuffer(p_sEncryptedFile, p_nOffset, p_keyPath, builder, false);
			CheckError();
			// Only the first length characters are kept, and Substring throws if the returned
			// length exceeds the text produced.
			return builder.ToString().Substring(0, length);
		}	
		
		public static string GetKey(string p_sEncryptedFile, int p_nOffset, string p_sPrivateKeyPath)
		{
			StringBuilder builder = new StringBuilder(32);
			AESGetKey(p_sEncryptedFile, p_nOffset, p_sPrivateKeyPath, builder);
			CheckError();
			return builder.ToString();
		}

		private static string GetMode()
		{
			string sMode = "";

			if (m_oMode == FileMode.Read)
			{
				sMode = "rb";
			}
			else if (m_oMode == FileMode.Write)
			{
				sMode = "wb";
			}
			else
			{
				// This branch is reached only by a FileMode value cast from outside the two
				// declared members.
				throw new Exception("Invalid mode");
			}
		
			return sMode;
		}

		public static void CheckError()
		{

			StringBuilder sError = new StringBuilder(512);
			AESGetLastError(sError);
			m_sError = sError.ToString();

			// An empty error string means success, and m_sError is overwritten with the latest
			// text on every call.
			if (sError.Length > 0)
				throw new Exception(m_sError);
		}
	}

	public enum BufferSize
	{
		Plaintext=32014,
		EncText=32016
	}

	public enum FileMode
	{
		Read,
		Write
	}
}
