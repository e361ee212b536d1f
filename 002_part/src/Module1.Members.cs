/*
 * Static state and helpers for reading image data in an image that mixes native and managed code.
 * The extern methods are implemented in native code. The managed helpers do four things: read
 * through a stbi__context byte cursor, test format signatures, inflate zlib data, and hold one
 * object through a GCHandle. Signature tests advance the shared cursor, so a caller that probes
 * several formats must Rewind between probes, as GetGifInfoCore does when its test fails.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using ixdalin.security.dewarping;
using CrtImplementationDetails;

/// <summary>
/// The fields and helpers Module1.cs uses. Native routines of the mixed image are declared
/// extern; the managed helpers are written here.
/// </summary>
internal partial class Module1
{
	internal static float piSingle;

	internal static float piDouble;

	internal unsafe static sbyte* failureReason;

	internal static int flipVerticallyOnLoad;

	/// <summary>
	/// hdrToLdrGamma below is the reciprocal, 1/2.2 (about 0.4545), so with both scales at 1 the
	/// two gammas are inverses of each other.
	/// </summary>
	internal static float ldrToHdrGamma = 2.2f;

	internal static float ldrToHdrScale = 1f;

	internal static float hdrToLdrGamma = 1f / 2.2f;

	internal static float hdrToLdrScale = 1f;

	internal static int unpremultiplyOnLoad;

	internal static int convertIphonePngToRgb;

	internal static int moduleRefCount;

	internal unsafe static delegate*<void>* onExitBegin;

	internal unsafe static delegate*<void>* onExitEnd;

	internal static ulong exitListSize;

	internal static bool defaultDomainInitialized;

	internal static bool nativeVtablesInitialized;

	internal static bool nativeStartupOwned;

	internal static bool isAppDomainUnloading;

	internal static uint __scrt_native_dllmain_reason;

	internal static __scrt_native_startup_state __scrt_current_native_startup_state;

	/// <summary>
	/// Unmanaged with PreserveSig means the body is native code called with exactly this signature,
	/// and SuppressUnmanagedCodeSecurity skips the security stack walk on each call.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void DestroyException(std.exception* p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern unsafe bool IsLargeString(std._String_val* p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std._String_val* ConstructStringValueCore(std._String_val* p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.basic_string* AssignCString(std.basic_string* p0, sbyte* p1, ulong p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void DeallocateRaw(void* p0, ulong p1);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* AllocateAlignedBytes(ulong p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe long GetByteDistanceCore(byte* p0, byte* p1, std.random_access_iterator_tag p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe byte* CopyBytesCore(byte* p0, byte* p1, byte* p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __ehvec_dtor(void* p0, ulong p1, ulong p2, delegate*<void*, void> p3);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool IsDefaultDomain();

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool IsNativeStartupComplete();

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void InitializeDefaultDomainCore();

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void InitializeModuleCore(LanguageSupport* p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void UninitializeDefaultDomain();

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _exit_callback();

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _app_exit_callback();

	/// <summary>
	/// Past the end of the buffer every read gives 0.
	/// </summary>
	internal unsafe static byte ReadByte(stbi__context* s)
	{
		byte result = 0;
		// The strict less-than keeps img_buffer_end exclusive; at the end the cursor stays put, so
		// repeated reads keep returning 0.
		if (s->img_buffer < s->img_buffer_end)
		{
			result = *s->img_buffer++;
		}
		return result;
	}

	internal unsafe static void Rewind(stbi__context* s)
	{
		// Restores the end bound as well as the cursor, so the full original range is readable
		// again.
		s->img_buffer = s->img_buffer_original;
		s->img_buffer_end = s->img_buffer_original_end;
	}

	/// <summary>
	/// A negative count moves to the end of the buffer.
	/// </summary>
	internal unsafe static void Skip(stbi__context* s, int n)
	{
		// A positive n is not clamped; if the cursor lands past img_buffer_end, ReadByte still
		// returns 0 and AtEnd returns 1, since both compare against that bound.
		if (n < 0)
		{
			s->img_buffer = s->img_buffer_end;
		}
		else
		{
			s->img_buffer += n;
		}
	}

	internal unsafe static int AtEnd(stbi__context* s)
	{
		int result = ((s->img_buffer >= s->img_buffer_end) ? 1 : 0);
		return result;
	}

	/// <summary>
	/// Compares the bytes read from s with signature, stopping at the first mismatch.
	/// </summary>
	internal unsafe static int MatchSignature(stbi__context* s, byte[] signature)
	{
		// Bytes are consumed up to and including the first mismatch, so the cursor is left
		// mid-signature on failure; an empty signature matches without reading anything.
		for (int i = 0; i < signature.Length; i++)
		{
			if (ReadByte(s) != signature[i])
			{
				return 0;
			}
		}
		return 1;
	}

	internal unsafe static int TestPngCore(stbi__context* s)
	{
		// Returns 1 only when all eight bytes at the cursor match this fixed signature.
		int result = MatchSignature(s, new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
		return result;
	}

	/// <summary>
	/// A Softimage PIC file starts with a four-byte magic and has "PICT" at offset 88.
	/// </summary>
	internal unsafe static int TestPicCore(stbi__context* s)
	{
		int result = 0;
		if (MatchSignature(s, new byte[] { 83, 128, 246, 52 }) != 0)
		{
			Skip(s, 84);
			result = MatchSignature(s, new byte[] { 80, 73, 67, 84 });
		}
		return result;
	}

	internal unsafe static int TestHdrCore(stbi__context* s)
	{
		// None of these eleven bytes is 0, so input shorter than the header fails, because
		// ReadByte yields 0 past the end.
		int result = MatchSignature(s, new byte[] { 35, 63, 82, 65, 68, 73, 65, 78, 67, 69, 10 });
		return result;
	}

	/// <summary>
	/// Reads the width and height that follow the GIF signature. comp is always 4, and any of x, y
	/// and comp may be null.
	/// </summary>
	internal unsafe static int GetGifInfoCore(stbi__context* s, int* x, int* y, int* comp)
	{
		int result = 0;
		// A failed test rewinds the context for the next format probe; on success the cursor is
		// left after the height instead.
		if (TestGifCore(s) == 0)
		{
			Rewind(s);
		}
		else
		{
			int width = ReadUInt16LittleEndian(s);
			int height = ReadUInt16LittleEndian(s);
			if (x != null)
			{
				*x = width;
			}
			if (y != null)
			{
				*y = height;
			}
			if (comp != null)
			{
				*comp = 4;
			}
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Inflates a zlib stream (2-byte header, deflate data) into a buffer from AllocateBuffer.
	/// Returns null when the data is not a valid zlib stream.
	/// </summary>
	internal unsafe static sbyte* stbi_zlib_decode_malloc_guesssize(sbyte* buffer, int len, int initial_size, int* outlen)
	{
		// Checks the zlib header. The two bytes read as a big-endian number must be a multiple of
		// 31 (0x78 0x9C is 30876 = 31 x 996), the low nibble of the first byte must be 8
		// (deflate), and bit 0x20 of the second (preset dictionary) must be clear. Any failure, or
		// fewer than 2 bytes, returns null before anything is allocated.
		if (len < 2 || (((byte)buffer[0] << 8) + (byte)buffer[1]) % 31 != 0 || (buffer[0] & 0xF) != 8 || (buffer[1] & 0x20) != 0)
		{
			return null;
		}
		// initial_size only presets the stream capacity, which grows as needed.
		MemoryStream output = new MemoryStream(initial_size);
		try
		{
			// The two header bytes are skipped because DeflateStream reads raw deflate data with
			// no zlib header.
			using (DeflateStream deflateStream = new DeflateStream(new UnmanagedMemoryStream((byte*)buffer + 2, len - 2), CompressionMode.Decompress))
			{
				deflateStream.CopyTo(output);
			}
		}
		catch (InvalidDataException)
		{
			// Only corrupt deflate data is turned into null; other exceptions propagate to the
			// caller.
			return null;
		}
		// GetBuffer can be longer than the data written, so output.Length bounds both the
		// allocation and the copy.
		sbyte* result = (sbyte*)AllocateBuffer((ulong)output.Length);
		Marshal.Copy(output.GetBuffer(), 0, (IntPtr)result, (int)output.Length);
		if (outlen != null)
		{
			*outlen = (int)output.Length;
		}
		return result;
	}

	[SecurityCritical]
	internal unsafe static void StoreFiberValue(object value)
	{
		// The handle keeps value reachable until ClearFiberValue frees it; its IntPtr is kept as a
		// raw pointer.
		fiberCookieHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
	}

	[SecurityCritical]
	internal unsafe static void ClearFiberValue()
	{
		// Resetting to null after Free makes a second call do nothing and makes GetFiberLockObject
		// return null.
		if (fiberCookieHandle != null)
		{
			GCHandle.FromIntPtr(new IntPtr(fiberCookieHandle)).Free();
			fiberCookieHandle = null;
		}
	}

	[SecurityCritical]
	internal unsafe static object GetFiberLockObject()
	{
		object result = null;
		if (fiberCookieHandle != null)
		{
			result = GCHandle.FromIntPtr(new IntPtr(fiberCookieHandle)).Target;
		}
		return result;
	}
}

namespace ixdalin.security.dewarping
{
	/// <summary>
	/// stb_image reading state over a memory buffer. Rewind returns to the original bounds.
	/// </summary>
	internal unsafe struct stbi__context
	{
		/// <summary>
		/// Read cursor, advanced by ReadByte and Skip.
		/// </summary>
		internal byte* img_buffer;
		/// <summary>
		/// Exclusive end bound, compared against by ReadByte and AtEnd.
		/// </summary>
		internal byte* img_buffer_end;
		/// <summary>
		/// The starting bounds, copied back into the cursor and end by Rewind.
		/// </summary>
		internal byte* img_buffer_original;
		internal byte* img_buffer_original_end;
	}
}
