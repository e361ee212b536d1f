/*
 * Declares the native entry points this SDK calls: an output-stream library addressed through
 * integer handles that accepts pixel frames and reports a URI and error text, a signing call in
 * the licensing library, and the Win32 call that sets the DLL search directory.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SYLANIX.SafeZoneSdk
{
	static class NativeMethods
	{
		#region Managed-unmanaged declarations
		[DllImport( "DB_OStream.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern int	DB_OS_Create( int channelType,  UInt32 maxBufferSize, IntPtr existingURI );

		[DllImport( "DB_OStream.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern int	DB_OS_Destroy( int os );

		[DllImport( "DB_OStream.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern int	DB_OS_PutFrame( int os,
													IntPtr pixelBuffer,  int sizeOfPixelBuffer,
													int imageWidth,  int imageHeight,
													int pixelFormat,  IntPtr extraData );

		[DllImport( "DB_OStream.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr	DB_OS_GetURI( int os );

		[DllImport( "DB_OStream.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr	DB_OS_GetErrorMessage( int errorCode );



		/// <summary>
		/// DllImport resolves each library on its first call, so this must run before any DB_ call
		/// to change where they load from; on failure it returns false, and
		/// Marshal.GetLastWin32Error gives the reason.
		/// </summary>
		[DllImport( "kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode )]
		internal static extern bool	SetDllDirectory( string lpPathName );
		#endregion



		#region DLL Entry points
		/// <summary>
		/// The StringBuilder is read and rewritten in place, so its capacity should cover the
		/// buffer size passed. A password character with no ANSI mapping throws instead of being
		/// replaced by a look-alike.
		/// </summary>
		[DllImport( "DB_SafeZoneLicensing.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true, CharSet = CharSet.Ansi, SetLastError = true )]
		public static extern int
					DB_SignLicense( StringBuilder ioLicenseContent, uint iLicenseContentBufferSize,
									[MarshalAs( UnmanagedType.LPStr )] string iLicensePassword );
		#endregion
	}
}
