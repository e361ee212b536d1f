/*
 * Declares native entry points (C runtime, Windows kernel, Direct3D 11 and a dewarping engine) and
 * a set of static helpers built on them. These helpers cover C++-style string, vector and
 * allocator plumbing, pan and tilt angle limits, image-header probing and byte readers, and the
 * load and unload lifecycle of a mixed-mode module. Most helpers are thin: they cast a pointer,
 * return an argument unchanged, or forward to one native call, so behaviour depends on struct
 * layouts defined elsewhere. Lifecycle state lives in static fields marked FixedAddressValueType,
 * so they keep one fixed address. LoadModuleSafely raises a shared reference count and runs module
 * initialisation, and OnAppDomainUnload lowers that count exactly once per registered unload. Call
 * order matters: a GC handle must be allocated before a load error message is set or read, and
 * InitPiConstantDouble must run before ClampTilt or WrapPan use piDouble.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using ixdalin.security.dewarping;
using CrtImplementationDetails;

internal partial class Module1
{
	/// <summary>
	/// Holds 0 or 1. OnAppDomainUnload flips it to 1 with Interlocked.Exchange, so only the first
	/// unload event that passes the gate does any teardown. ResetShutdownStarted puts it back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int shutdownStarted;

	/// <summary>
	/// Set back to Progress.Unknown by ResetStartupProgress. The three other Progress fields below
	/// are reset the same way by their own reset helpers.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress startupProgress;

	[FixedAddressValueType]
	internal static Progress unloadProgress;

	/// <summary>
	/// Gate for OnAppDomainUnload: while this is 0, unload events are ignored entirely.
	/// ResetUnloadRegistered clears it.
	/// </summary>
	[FixedAddressValueType]
	internal static int unloadRegistered;

	/// <summary>
	/// Cleared to false by ResetNativeStartupPending.
	/// </summary>
	[FixedAddressValueType]
	internal static bool nativeStartupPending;

	[FixedAddressValueType]
	internal static Progress initProgress;

	[FixedAddressValueType]
	internal static Progress registrationProgress;

	/// <summary>
	/// End pointer of the app-domain exit list. _initatexit_app_domain sets it equal to the begin
	/// pointer, so an empty list is recognised by begin == end.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// Raw IntPtr value of a GCHandle. GetFiberValue rebuilds the handle from it, and returns null
	/// while this is null.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* fiberCookieHandle;

	/// <summary>
	/// Nesting depth for EnterFiberScope and ExitFiberScope. The shared fiber value is cleared when
	/// the depth returns to 0, so every enter needs exactly one matching exit.
	/// </summary>
	[FixedAddressValueType]
	internal static int fiberRefCount;

	/// <summary>
	/// Capacity of the app-domain exit list in entries. Thirty-two 8-byte function pointers fill
	/// exactly the 256-byte block that _initatexit_app_domain allocates.
	/// </summary>
	[FixedAddressValueType]
	internal static ulong __exit_list_size_app_domain;

	/// <summary>
	/// Start of the app-domain exit list, stored in EncodePointer form. It has to go through
	/// DecodePointer before it can be dereferenced.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitbegin_app_domain;

	/// <summary>
	/// Reverses EncodePointer for the current process. The exit-list begin pointers set by
	/// _initatexit_m and _initatexit_app_domain are stored encoded, so any code that walks those
	/// lists must decode them first.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* DecodePointer(void* _Ptr);

	[DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* EncodePointer(void* _Ptr);

	/// <summary>
	/// Builds the vector's value part in place at the given address. ConstructVectorPair passes the
	/// pair's own address here, because the allocator part takes no bytes.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std._Vector_val* ConstructVectorStorage(std._Vector_val* p0);

	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_invalid_parameter_noinfo_noreturn", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern void _invalid_parameter_noinfo_noreturn();

	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "strlen", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe ulong strlen(sbyte* p0);

	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_stat64i32", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int _stat64i32(sbyte* p0, _stat64i32* p1);

	/// <summary>
	/// Native helpers behind DestroyExceptionPtr and AssignExceptionPtr. They release or copy the
	/// exception held by an exception_ptr.
	/// </summary>
	[DllImport("MSVCP140.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "?__ExceptionPtrDestroy@@YAXPEAX@Z", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void __ExceptionPtrDestroy(void* p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void delete(void* p0, ulong p1);

	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "fabs", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern double fabs(double p0);

	[DllImport("VCRUNTIME140.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__std_exception_copy", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

	[DllImport("MSVCP140.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "?_Xlength_error@std@@YAXPEBD@Z", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ThrowLengthError(sbyte* p0);

	[DllImport("MSVCP140.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "?__ExceptionPtrCopy@@YAXPEAXPEBX@Z", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void __ExceptionPtrCopy(void* p0, void* p1);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* @new(ulong p0);

	[DllImport("VCRUNTIME140.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "memcpy", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void* memcpy(void* p0, void* p1, ulong p2);

	[DllImport("VCRUNTIME140.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "memmove", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* memmove(void* p0, void* p1, ulong p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void DeallocateAligned(void* p0, ulong p1);

	[DllImport("VCRUNTIME140.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__std_exception_destroy", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void __std_exception_destroy(__std_exception_data* p0);

	/// <summary>
	/// Returns an HRESULT as an int. The created device and immediate context come back through the
	/// two double-pointer arguments, and the chosen feature level through the pointer before the
	/// context.
	/// </summary>
	[DllImport("d3d11.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "D3D11CreateDevice", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int D3D11CreateDevice(IDXGIAdapter* p0, D3D_DRIVER_TYPE p1, HINSTANCE__* p2, uint p3, D3D_FEATURE_LEVEL* p4, uint p5, uint p6, ID3D11Device** p7, D3D_FEATURE_LEVEL* p8, ID3D11DeviceContext** p9);

	/// <summary>
	/// The bool argument is marshalled as one byte (U1), matching a native one-byte bool.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe MireLix.IAIODewarperIfc* CreateDewarperInstance([MarshalAs(UnmanagedType.U1)] bool p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void DestroyDewarperInstance(MireLix.IAIODewarperIfc* p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe PanTiltZoom* ConstructPanTiltZoom(PanTiltZoom* p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Point* ConstructPoint(Point* p0, ulong p1, ulong p2, ulong p3, ulong p4);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Rectangle* ConstructRectangle(Rectangle* p0, int p1, int p2, ulong p3, ulong p4, ulong p5, ulong p6);

	[DllImport("VCRUNTIME140.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "memset", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void* memset(void* p0, int p1, ulong p2);

	[DllImport("DewarpingEngine.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ConvertPanTiltZoom", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe ReturnCode ConvertPanTiltZoom(PanTiltZoom* p0, PanTiltZoom* p1);

	[DllImport("DewarpingEngine.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ConvertPanTiltZoomBack", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe ReturnCode ConvertPanTiltZoomBack(PanTiltZoom* p0, PanTiltZoom* p1);

	[DllImport("DewarpingEngine.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ConstructImage", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe Image* ConstructImage(Image* p0);

	/// <summary>
	/// Takes a byte buffer and its length as a 64-bit count, plus a mounting type. It reports a
	/// factory status through the last pointer as well as returning the configuration pointer.
	/// </summary>
	[DllImport("DewarpingEngine.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CreateConfiguration", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe IConfiguration* CreateConfiguration(byte* p0, ulong p1, CameraMounting.Type p2, FactoryReturnCode.Type* p3);

	[DllImport("DewarpingEngine.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "DestroyConfiguration", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void DestroyConfiguration(IConfiguration* p0);

	[DllImport("DewarpingEngine.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CreateDewarperWithPtz", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe IDewarperWithPtz* CreateDewarperWithPtz(IConfiguration* p0);

	[DllImport("DewarpingEngine.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CreateSecondaryDewarperWithPtz", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe IDewarperWithPtz* CreateSecondaryDewarperWithPtz(IConfiguration* p0);

	[DllImport("DewarpingEngine.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "DestroyDewarper", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void DestroyDewarper(IDewarper* p0);

	[DllImport("VCRUNTIME140.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__CxxQueryExceptionSize", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern int __CxxQueryExceptionSize();

	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "acosf", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern float acosf(float p0);

	[DllImport("VCRUNTIME140.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__CxxDetectRethrow", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __CxxDetectRethrow(void* p0);

	[DllImport("VCRUNTIME140.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__CxxUnregisterExceptionObject", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

	[DllImport("VCRUNTIME140.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__CxxExceptionFilter", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	[DllImport("VCRUNTIME140.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__RTDynamicCast", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* __RTDynamicCast(void* p0, int p1, void* p2, void* p3, int p4);

	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "sqrtf", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern float sqrtf(float p0);

	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LeaveCriticalSection", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void LeaveCriticalSection(_RTL_CRITICAL_SECTION* p0);

	[DllImport("VCRUNTIME140.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__CxxRegisterExceptionObject", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "EnterCriticalSection", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void EnterCriticalSection(_RTL_CRITICAL_SECTION* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "atan", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern double atan(double p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "malloc", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* malloc(ulong p0);

	/// <summary>
	/// Returns how many whole elements were read. ReadStreamCallback passes an element size of 1,
	/// so the result is a byte count.
	/// </summary>
	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "fread", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe ulong fread(void* p0, ulong p1, ulong p2, _iobuf* p3);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "pow", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern double pow(double p0, double p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_lrotl", SetLastError = true)]
	internal static extern uint _lrotl(uint p0, int p1);

	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "feof", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int feof(_iobuf* p0);

	[SuppressUnmanagedCodeSecurity]
	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "free", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void free(void* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ldexp", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern double ldexp(double p0, int p1);

	[DllImport("VCRUNTIME140.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "memcmp", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int memcmp(void* p0, void* p1, ulong p2);

	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "strtol", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int strtol(sbyte* p0, sbyte** p1, int p2);

	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "fopen_s", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int fopen_s(_iobuf** p0, sbyte* p1, sbyte* p2);

	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "strncmp", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int strncmp(sbyte* p0, sbyte* p1, ulong p2);

	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "strcmp", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int strcmp(sbyte* p0, sbyte* p1);

	/// <summary>
	/// The third argument is the C origin code. SkipStreamCallback passes 1, the standard SEEK_CUR
	/// value, so offsets are taken from the current position.
	/// </summary>
	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "fseek", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int fseek(_iobuf* p0, int p1, int p2);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "realloc", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* realloc(void* p0, ulong p1);

	[SuppressUnmanagedCodeSecurity]
	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "fclose", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int fclose(_iobuf* p0);

	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "abs", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern int abs(int p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ftell", SetLastError = true)]
	internal static extern unsafe int ftell(_iobuf* p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* _getFiberPtrId();

	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_cexit", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _cexit();

	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "Sleep", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void Sleep(uint p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "abort", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void abort();

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void __security_init_cookie();

	[DllImport("VCRUNTIME140.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__FrameUnwindFilter", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "terminate", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void terminate();

	/// <summary>
	/// Widens to double, calls fabs and narrows back. Every float is exact as a double, so the
	/// round trip loses nothing: for example -2.5f becomes 2.5f.
	/// </summary>
	internal static float fabsf(float _X)
	{
		float result = (float)fabs(_X);
		return result;
	}

	/// <summary>
	/// Placement form of new: it allocates nothing and returns _Where, so the caller constructs the
	/// object in memory it already owns. _Size is ignored.
	/// </summary>
	internal unsafe static void* @new(ulong _Size, void* _Where)
	{
		void* result = _Where;
		return result;
	}

	internal static float AbsSingle(float _Xx)
	{
		float result = fabsf(_Xx);
		return result;
	}

	internal unsafe static void DestroyExceptionPtr(std.exception_ptr* thisptr)
	{
		__ExceptionPtrDestroy(thisptr);
	}

	/// <summary>
	/// Copies the exception held by _Rhs into thisptr through the native copy, then returns thisptr
	/// so assignments can be chained.
	/// </summary>
	[SpecialName]
	internal unsafe static std.exception_ptr* AssignExceptionPtr(std.exception_ptr* thisptr, std.exception_ptr* _Rhs)
	{
		__ExceptionPtrCopy(thisptr, _Rhs);
		return thisptr;
	}

	/// <summary>
	/// Reinterprets the stat buffer as the native _stat64i32 layout; the two types must share that
	/// layout. Returns the native result code unchanged.
	/// </summary>
	internal unsafe static int GetFileStatus(sbyte* _FileName, stat* _Stat)
	{
		int result = _stat64i32(_FileName, (_stat64i32*)_Stat);
		return result;
	}

	/// <summary>
	/// Reports the largest stream size as long.MaxValue.
	/// </summary>
	internal static long GetMaxStreamSize()
	{
		long result = long.MaxValue;
		return result;
	}

	internal unsafe static ulong GetStringLength(sbyte* _First)
	{
		ulong result = strlen(_First);
		return result;
	}

	/// <summary>
	/// memcpy requires that the two ranges do not overlap; use MoveChars when they might.
	/// </summary>
	internal unsafe static sbyte* CopyChars(sbyte* _First1, sbyte* _First2, ulong _Count)
	{
		sbyte* result = (sbyte*)memcpy(_First1, _First2, _Count);
		return result;
	}

	/// <summary>
	/// memmove handles overlapping ranges, for example shifting characters within one string
	/// buffer.
	/// </summary>
	internal unsafe static sbyte* MoveChars(sbyte* _First1, sbyte* _First2, ulong _Count)
	{
		sbyte* result = (sbyte*)memmove(_First1, _First2, _Count);
		return result;
	}

	internal unsafe static void AssignChar(sbyte* _Left, sbyte* _Right)
	{
		*_Left = *_Right;
	}

	internal unsafe static void OrphanAllIterators(std._Container_base0* thisptr)
	{
	}

	/// <summary>
	/// Writes 0 into the first 8 bytes of the container, which is where AdoptContainer reads the
	/// proxy pointer from, and returns thisptr.
	/// </summary>
	[SpecialName]
	internal unsafe static std._Container_base12* ResetContainer(std._Container_base12* thisptr, std._Container_base12* A_0)
	{
		*(long*)thisptr = 0L;
		return thisptr;
	}

	/// <summary>
	/// Copies the parent's first 8 bytes (its proxy pointer) into the iterator's first 8 bytes. A
	/// null parent leaves the iterator untouched.
	/// </summary>
	internal unsafe static void AdoptContainer(std._Iterator_base12* thisptr, std._Container_base12* _Parent)
	{
		if (_Parent != null)
		{
			std._Container_proxy* proxy = (std._Container_proxy*)(*(long*)_Parent);
			*(long*)thisptr = (long)proxy;
		}
	}

	/// <summary>
	/// Element count and byte count are the same here, so the count passes through unchanged.
	/// </summary>
	internal static ulong GetAllocationCount(ulong _Count)
	{
		ulong result = _Count;
		return result;
	}

	/// <summary>
	/// Goes through the native operator new. AllocateBytesRaw routes only requests between 1 and
	/// 4095 bytes here.
	/// </summary>
	internal unsafe static void* AllocateDefault(ulong _Bytes)
	{
		void* result = @new(_Bytes);
		return result;
	}

	internal static ulong ConvertLength(ulong _Len)
	{
		ulong result = _Len;
		return result;
	}

	/// <summary>
	/// Destruction walks the base-class chain by casting. IosFailure goes to SystemError, then
	/// SystemErrorBase, then RuntimeError, and finally DestroyException.
	/// </summary>
	internal unsafe static void DestroyRuntimeError(std.runtime_error* thisptr)
	{
		DestroyException((std.exception*)thisptr);
	}

	internal unsafe static void DestroyBadCast(std.bad_cast* thisptr)
	{
		DestroyException((std.exception*)thisptr);
	}

	internal unsafe static void DestroySystemErrorBase(std._System_error* thisptr)
	{
		DestroyRuntimeError((std.runtime_error*)thisptr);
	}

	internal unsafe static void DestroySystemError(std.system_error* thisptr)
	{
		DestroySystemErrorBase((std._System_error*)thisptr);
	}

	internal unsafe static void DestroyIosFailure(std.ios_base.failure* thisptr)
	{
		DestroySystemError((std.system_error*)thisptr);
	}

	internal unsafe static std.allocator<byte>* GetByteAllocator(std.allocator<byte>* thisptr)
	{
		return thisptr;
	}

	/// <summary>
	/// Resolves a basic_string to its character pointer in two steps: find the value part with
	/// GetStringValue, then pick the inline or heap buffer with GetStringData.
	/// </summary>
	internal unsafe static sbyte* GetCString(std.basic_string* thisptr)
	{
		sbyte* result = GetStringData(GetStringValue((std._String_alloc*)thisptr));
		return result;
	}

	internal unsafe static void DestroyStringBuffer(std._String_val._Bxty* thisptr)
	{
	}

	/// <summary>
	/// Starts by assuming the characters sit inline at the value's own address. When IsLargeString
	/// reports a large string, it reads the first 8 bytes as the heap pointer instead. The result
	/// is the same address the string's data accessor would return.
	/// </summary>
	internal unsafe static sbyte* GetStringData(std._String_val* thisptr)
	{
		sbyte* ptr = (sbyte*)thisptr;
		if (IsLargeString(thisptr))
		{
			ptr = UnfancyChars(*(sbyte**)thisptr);
		}
		sbyte* result = ptr;
		return result;
	}

	/// <summary>
	/// Same inline-or-heap choice as GetStringData, for read-only callers.
	/// </summary>
	internal unsafe static sbyte* GetStringDataConst(std._String_val* thisptr)
	{
		sbyte* ptr = (sbyte*)thisptr;
		if (IsLargeString(thisptr))
		{
			ptr = UnfancyChars(*(sbyte**)thisptr);
		}
		sbyte* result = ptr;
		return result;
	}

	internal unsafe static std.allocator<sbyte>* CopyCharAllocator(std.allocator<sbyte>* thisptr, std.allocator<sbyte>* _Al)
	{
		std.allocator<sbyte>* result = thisptr;
		return result;
	}

	/// <summary>
	/// The allocator part of the compressed pair takes no bytes, so the string value sits at the
	/// very start. All the GetPair* helpers therefore return the same address under a different
	/// type.
	/// </summary>
	internal unsafe static std._String_val* GetStringValue(std._String_alloc* thisptr)
	{
		std._String_val* result = GetPairValue((std._Compressed_pair<std.allocator<sbyte>, std._String_val>*)thisptr);
		return result;
	}

	internal unsafe static std._String_val* GetStringValueConst(std._String_alloc* thisptr)
	{
		std._String_val* result = GetPairValueConst((std._Compressed_pair<std.allocator<sbyte>, std._String_val>*)thisptr);
		return result;
	}

	internal unsafe static std.allocator<sbyte>* GetCharAllocator(std._String_alloc* thisptr)
	{
		std.allocator<sbyte>* result = GetPairAllocator((std._Compressed_pair<std.allocator<sbyte>, std._String_val>*)thisptr);
		return result;
	}

	internal unsafe static std.allocator<sbyte>* GetCharAllocatorConst(std._String_alloc* thisptr)
	{
		std.allocator<sbyte>* result = GetPairAllocatorConst((std._Compressed_pair<std.allocator<sbyte>, std._String_val>*)thisptr);
		return result;
	}

	internal unsafe static void OrphanStringIterators(std._String_alloc* thisptr)
	{
		OrphanAllIterators((std._Container_base0*)GetStringValueConst(thisptr));
	}

	internal unsafe static std._String_alloc* ConstructStringStorage(std._String_alloc* thisptr)
	{
		ConstructStringPair((std._Compressed_pair<std.allocator<sbyte>, std._String_val>*)thisptr, new std._Zero_then_variadic_args_t());
		return thisptr;
	}

	/// <summary>
	/// Returns a pointer to the larger of two counts, not a copy. On a tie it returns _Left; for
	/// example *_Left = 5 and *_Right = 5 gives _Left.
	/// </summary>
	internal unsafe static ulong* MaxOfCounts(ulong* _Left, ulong* _Right)
	{
		ulong* result = ((*_Left < *_Right) ? _Right : _Left);
		return result;
	}

	/// <summary>
	/// Measures the text with strlen, so _Ptr must be null-terminated. It then delegates to the
	/// three-argument overload with that length.
	/// </summary>
	internal unsafe static std.basic_string* AssignCString(std.basic_string* thisptr, sbyte* _Ptr)
	{
		std.basic_string* result = AssignCString(thisptr, _Ptr, ConvertLength(GetStringLength(_Ptr)));
		return result;
	}

	/// <summary>
	/// Because each sbyte is one byte, the character count is also the byte count handed to
	/// AllocateBytesRaw. A count of 0 gives null.
	/// </summary>
	internal unsafe static sbyte* AllocateChars(std.allocator<sbyte>* thisptr, ulong _Count)
	{
		sbyte* result = (sbyte*)AllocateBytesRaw(GetAllocationCount(_Count));
		return result;
	}

	/// <summary>
	/// Passes the same count that was used to allocate through to DeallocateRaw. Both sides must
	/// agree on it, because the allocation path depends on the size.
	/// </summary>
	internal unsafe static void DeallocateChars(std.allocator<sbyte>* thisptr, sbyte* _Ptr, ulong _Count)
	{
		DeallocateRaw(_Ptr, _Count);
	}

	internal unsafe static void DeallocateBytes(std.allocator<byte>* thisptr, byte* _Ptr, ulong _Count)
	{
		DeallocateRaw(_Ptr, _Count);
	}

	internal unsafe static std._String_val* GetPairValue(std._Compressed_pair<std.allocator<sbyte>, std._String_val>* thisptr)
	{
		std._String_val* result = (std._String_val*)thisptr;
		return result;
	}

	internal unsafe static std._String_val* GetPairValueConst(std._Compressed_pair<std.allocator<sbyte>, std._String_val>* thisptr)
	{
		std._String_val* result = (std._String_val*)thisptr;
		return result;
	}

	internal unsafe static std.allocator<sbyte>* GetPairAllocator(std._Compressed_pair<std.allocator<sbyte>, std._String_val>* thisptr)
	{
		std.allocator<sbyte>* result = (std.allocator<sbyte>*)thisptr;
		return result;
	}

	internal unsafe static std.allocator<sbyte>* GetPairAllocatorConst(std._Compressed_pair<std.allocator<sbyte>, std._String_val>* thisptr)
	{
		std.allocator<sbyte>* result = (std.allocator<sbyte>*)thisptr;
		return result;
	}

	/// <summary>
	/// Reports ulong.MaxValue as the largest character count the allocator will accept.
	/// </summary>
	internal unsafe static ulong GetMaxCharCount(std.allocator<sbyte>* A_0)
	{
		ulong result = ulong.MaxValue;
		return result;
	}

	/// <summary>
	/// Same layout rule as the string pair: the byte allocator takes no space, so the vector value
	/// starts at the pair's address.
	/// </summary>
	internal unsafe static std._Vector_val* GetVectorValue(std._Compressed_pair<std.allocator<byte>, std._Vector_val>* thisptr)
	{
		std._Vector_val* result = (std._Vector_val*)thisptr;
		return result;
	}

	internal unsafe static std._Vector_val* GetVectorValueConst(std._Compressed_pair<std.allocator<byte>, std._Vector_val>* thisptr)
	{
		std._Vector_val* result = (std._Vector_val*)thisptr;
		return result;
	}

	internal unsafe static std.allocator<byte>* GetVectorAllocator(std._Compressed_pair<std.allocator<byte>, std._Vector_val>* thisptr)
	{
		std.allocator<byte>* result = (std.allocator<byte>*)thisptr;
		return result;
	}

	/// <summary>
	/// Returns a pointer to the smaller count, keeping _Left on a tie. For example 3 and 7 gives
	/// _Right only if *_Right is 3.
	/// </summary>
	internal unsafe static ulong* MinOfCounts(ulong* _Left, ulong* _Right)
	{
		ulong* result = ((*_Right < *_Left) ? _Right : _Left);
		return result;
	}

	internal unsafe static sbyte* UnfancyChars(sbyte* _Ptr)
	{
		sbyte* result = _Ptr;
		return result;
	}

	/// <summary>
	/// Builds the string storage from an existing allocator. The allocator has no state, so only
	/// the value part is actually constructed.
	/// </summary>
	internal unsafe static std._String_alloc* ConstructStringWithAllocator(std._String_alloc* thisptr, std.allocator<sbyte>* _Al)
	{
		ConstructStringPairWithAllocator((std._Compressed_pair<std.allocator<sbyte>, std._String_val>*)thisptr, new std._One_then_variadic_args_t(), ForwardCharAllocator(_Al));
		return thisptr;
	}

	/// <summary>
	/// Default construction: constructs the stateless allocator, then the string value core, both
	/// at thisptr.
	/// </summary>
	internal unsafe static std._Compressed_pair<std.allocator<sbyte>, std._String_val>* ConstructStringPair(std._Compressed_pair<std.allocator<sbyte>, std._String_val>* thisptr, std._Zero_then_variadic_args_t A_0)
	{
		ConstructCharAllocator((std.allocator<sbyte>*)thisptr);
		ConstructStringValueCore((std._String_val*)thisptr);
		return thisptr;
	}

	internal unsafe static sbyte** IdentityCharPointer(sbyte** _Val)
	{
		sbyte** result = _Val;
		return result;
	}

	internal unsafe static void DestroyCharPointer(std.allocator<sbyte>* A_0, sbyte** _Ptr)
	{
	}

	/// <summary>
	/// Uses placement new into _Ptr to write 8 bytes copied from *a. In effect it stores the
	/// pointer held in a into the slot _Ptr.
	/// </summary>
	internal unsafe static void ConstructCharPointer(std.allocator<sbyte>* __unnamed000, sbyte** _Ptr, sbyte** a)
	{
		*(long*)@new(8uL, _Ptr) = *(long*)ForwardCharPointer(a);
	}

	/// <summary>
	/// Picks the allocation path by size. Requests of 4096 bytes or more go to
	/// AllocateAlignedBytes, 1 to 4095 bytes go to AllocateDefault, and 0 returns null without
	/// allocating. For example 10000 takes the aligned path and 64 the default one.
	/// </summary>
	internal unsafe static void* AllocateBytesRaw(ulong _Bytes)
	{
		void* result;
		if (_Bytes >= 4096)
		{
			result = AllocateAlignedBytes(_Bytes);
		}
		else if (_Bytes != 0)
		{
			result = AllocateDefault(_Bytes);
		}
		else
		{
			result = null;
		}
		return result;
	}

	internal unsafe static std.allocator<sbyte>* ConstructCharAllocator(std.allocator<sbyte>* thisptr)
	{
		std.allocator<sbyte>* result = thisptr;
		return result;
	}

	internal unsafe static std._String_val._Bxty* ConstructStringBufferUnion(std._String_val._Bxty* thisptr)
	{
		std._String_val._Bxty* result = thisptr;
		return result;
	}

	internal unsafe static byte* UnfancyBytes(byte* _Ptr)
	{
		byte* result = _Ptr;
		return result;
	}

	internal unsafe static std.allocator<sbyte>* ForwardCharAllocator(std.allocator<sbyte>* _Arg)
	{
		std.allocator<sbyte>* result = _Arg;
		return result;
	}

	/// <summary>
	/// The allocator is only forwarded and not stored, since it has no state. Only the string value
	/// core is built at thisptr.
	/// </summary>
	internal unsafe static std._Compressed_pair<std.allocator<sbyte>, std._String_val>* ConstructStringPairWithAllocator(std._Compressed_pair<std.allocator<sbyte>, std._String_val>* thisptr, std._One_then_variadic_args_t A_0, std.allocator<sbyte>* _Val1)
	{
		ForwardCharAllocator(_Val1);
		ConstructStringValueCore((std._String_val*)thisptr);
		return thisptr;
	}

	internal unsafe static sbyte** ForwardCharPointer(sbyte** _Arg)
	{
		sbyte** result = _Arg;
		return result;
	}

	internal unsafe static void DestroyByteRange(byte* __unnamed000, byte* __unnamed001, std.allocator<byte>* __unnamed002, std.bi __unnamed003)
	{
	}

	/// <summary>
	/// Same size rules as AllocateBytesRaw. For example 0 bytes returns null and 5000 bytes takes
	/// the aligned path.
	/// </summary>
	internal unsafe static byte* AllocateBytes(std.allocator<byte>* thisptr, ulong _Count)
	{
		byte* result = (byte*)AllocateBytesRaw(GetAllocationCount(_Count));
		return result;
	}

	internal unsafe static ulong GetMaxByteCount(std.allocator<byte>* A_0)
	{
		ulong result = ulong.MaxValue;
		return result;
	}

	internal unsafe static std.allocator<byte>* GetVectorAllocatorConst(std._Compressed_pair<std.allocator<byte>, std._Vector_val>* thisptr)
	{
		std.allocator<byte>* result = (std.allocator<byte>*)thisptr;
		return result;
	}

	internal unsafe static std.allocator<byte>* ForwardByteAllocator(std.allocator<byte>* _Arg)
	{
		std.allocator<byte>* result = _Arg;
		return result;
	}

	/// <summary>
	/// Builds the vector storage in place through the native ConstructVectorStorage; the forwarded
	/// allocator holds no data.
	/// </summary>
	internal unsafe static std._Compressed_pair<std.allocator<byte>, std._Vector_val>* ConstructVectorPair(std._Compressed_pair<std.allocator<byte>, std._Vector_val>* thisptr, std._One_then_variadic_args_t A_0, std.allocator<byte>* _Val1)
	{
		ForwardByteAllocator(_Val1);
		ConstructVectorStorage((std._Vector_val*)thisptr);
		return thisptr;
	}

	internal unsafe static void VerifyByteRange(byte** A_0, byte** A_1, std.bv A_2)
	{
	}

	/// <summary>
	/// Passes a default random-access tag so the constant-time difference overload is chosen.
	/// </summary>
	internal unsafe static long GetByteDistance(byte* _First, byte* _Last)
	{
		long result;
		std.random_access_iterator_tag random_access_iterator_tag = default(std.random_access_iterator_tag);
		result = GetByteDistanceCore(_First, _Last, random_access_iterator_tag);
		return result;
	}

	internal unsafe static long GetIteratorDistance(byte** _First, byte** _Last)
	{
		long result;
		std.random_access_iterator_tag random_access_iterator_tag = default(std.random_access_iterator_tag);
		result = GetIteratorDistanceCore(_First, _Last, random_access_iterator_tag);
		return result;
	}

	/// <summary>
	/// Subtracts the two addresses that the arguments point to, giving a byte distance. For example
	/// *_First = 0x1000 and *_Last = 0x1010 gives 16.
	/// </summary>
	internal unsafe static long GetIteratorDistanceCore(byte** _First, byte** _Last, std.random_access_iterator_tag A_2)
	{
		long result = (long)(*_Last) - (long)(*_First);
		return result;
	}

	internal unsafe static byte* UnwrapByteIterator(byte* _Src, long A_1)
	{
		byte* result = _Src;
		return result;
	}

	internal unsafe static std._Really_trivial_ptr_iterator_tag* ConstructTrivialIteratorTag(std._Really_trivial_ptr_iterator_tag* thisptr, byte** A_0, byte** A_1)
	{
		std._Really_trivial_ptr_iterator_tag* result = thisptr;
		return result;
	}

	/// <summary>
	/// The allocator and tag arguments only select this overload; the copy itself is done by
	/// CopyBytesCore.
	/// </summary>
	internal unsafe static byte* CopyTrivialBytes(byte* _First, byte* _Last, byte* _Dest, std.allocator<byte>* A_3, std._Really_trivial_ptr_iterator_tag A_4, std.bi A_5)
	{
		byte* result = CopyBytesCore(_First, _Last, _Dest);
		return result;
	}

	/// <summary>
	/// Stores the unwrapped pointer back into the iterator slot, moving the iterator to _UIt.
	/// </summary>
	internal unsafe static void SeekByteIterator(byte** _It, byte* _UIt)
	{
		*_It = _UIt;
	}

	/// <summary>
	/// acos(0) is half of pi, so doubling it gives pi in single precision (about 3.1415927).
	/// </summary>
	internal static void InitPiConstantSingle()
	{
		piSingle = (float)(2.0 * (double)ArcCosFloat(0f));
	}

	/// <summary>
	/// Destruction walks from the string to its pair, then its value, then DestroyStringBuffer.
	/// </summary>
	internal unsafe static void DestroyString(std._String_alloc* thisptr)
	{
		DestroyStringPair((std._Compressed_pair<std.allocator<sbyte>, std._String_val>*)thisptr);
	}

	internal unsafe static void DestroyStringPair(std._Compressed_pair<std.allocator<sbyte>, std._String_val>* thisptr)
	{
		DestroyStringValue((std._String_val*)thisptr);
	}

	internal unsafe static void DestroyStringValue(std._String_val* thisptr)
	{
		DestroyStringBuffer((std._String_val._Bxty*)thisptr);
	}

	internal static float ArcCosFloat(float _Xx)
	{
		float result = acosf(_Xx);
		return result;
	}

	internal static float SqrtFloat(float _Xx)
	{
		float result = sqrtf(_Xx);
		return result;
	}

	/// <summary>
	/// Same calculation as InitPiConstantSingle. ClampTilt and WrapPan read piDouble, so this must
	/// run before either of them.
	/// </summary>
	internal static void InitPiConstantDouble()
	{
		piDouble = (float)(2.0 * (double)ArcCosFloat(0f));
	}

	/// <summary>
	/// Returns thisptr without touching either converter; MovePtzConverter below does the same.
	/// </summary>
	internal unsafe static PtzConverter* CopyPtzConverter(PtzConverter* thisptr, PtzConverter* A_0)
	{
		PtzConverter* result = thisptr;
		return result;
	}

	internal unsafe static PtzConverter* MovePtzConverter(PtzConverter* thisptr, PtzConverter* A_0)
	{
		PtzConverter* result = thisptr;
		return result;
	}

	/// <summary>
	/// Returns true for any instance.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CpuIsSupported(MireLix.C_AIOD_CPU* thisptr)
	{
		bool result = true;
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CpuInitialize(MireLix.C_AIOD_CPU* thisptr, HWND__* hWnd, MireLix._EDewarpingMode mode, byte* lensConfigData, uint* configDataSize)
	{
		bool result = false;
		return result;
	}

	internal unsafe static void CpuSetVisible(MireLix.C_AIOD_CPU* thisptr, [MarshalAs(UnmanagedType.U1)] bool isVisible)
	{
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CpuRender(MireLix.C_AIOD_CPU* thisptr)
	{
		bool result = false;
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CpuAttachWindow(MireLix.C_AIOD_CPU* thisptr, HWND__* hWnd)
	{
		bool result = true;
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CpuGetDewarpingMode(MireLix.C_AIOD_CPU* thisptr, MireLix._EDewarpingMode* mode)
	{
		bool result = false;
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CpuGetImage(MireLix.C_AIOD_CPU* thisptr, byte* imageData, uint* width, uint* height, uint* stride, uint boundsX, uint boundsY, uint boundsW, uint boundsH)
	{
		bool result = false;
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CpuRemoveOverlay(MireLix.C_AIOD_CPU* thisptr, int overlay_id)
	{
		bool result = false;
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CpuClearOverlays(MireLix.C_AIOD_CPU* thisptr)
	{
		bool result = false;
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CpuGetOverlayImage(MireLix.C_AIOD_CPU* thisptr, int overlay_id, byte* imageData, uint* width, uint* height, uint* stride, uint boundsX1, uint boundsY1, uint boundsW, uint boundsH)
	{
		bool result = false;
		return result;
	}

	/// <summary>
	/// Keeps tilt inside a symmetric band that narrows as zoom decreases, and reads piDouble, so
	/// InitPiConstantDouble must already have run. Worked example: zoom 1 gives margin 0.45 and
	/// limit about 1.5708 - 0.01 - 0.45 = 1.1108, so 1.5 is clamped to 1.1108 and -2 to -1.1108. A
	/// zoom of 0 makes margin positive infinity.
	/// </summary>
	internal unsafe static float ClampTilt(MireLix.C_AIOD_CPU* thisptr, float newtilt, float zoom)
	{
		float tilt = 0f;
		float margin = (float)(0.44999998807907104 / (double)zoom);
		double limit = (double)piDouble / 2.0 - 0.009999999776482582 - (double)margin;
		// First raises values below the lower bound up to -limit, then the next line caps values
		// above +limit.
		tilt = (((double)newtilt > 0.0 - limit) ? newtilt : ((float)(0.0 - limit)));
		tilt = ((limit < (double)tilt) ? ((float)limit) : tilt);
		return tilt;
	}

	/// <summary>
	/// Applies at most one correction of a full turn in each direction. For example 4.0 becomes 4.0
	/// - 6.2832 = -2.2832. Inputs beyond three pi in magnitude stay outside the minus pi to pi
	/// range after one step.
	/// </summary>
	internal unsafe static float WrapPan(MireLix.C_AIOD_CPU* thisptr, float newpan)
	{
		if ((double)newpan > (double)piDouble)
		{
			newpan = (float)((double)newpan - 2.0 * (double)piDouble);
		}
		if ((double)newpan < (double)(0f - piDouble))
		{
			newpan = (float)((double)newpan + 2.0 * (double)piDouble);
		}
		float result = newpan;
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CpuLoadFile(MireLix.C_AIOD_CPU* thisptr, sbyte* filename)
	{
		bool result = false;
		return result;
	}

	/// <summary>
	/// Reports the fixed value 49 regardless of the instance.
	/// </summary>
	internal unsafe static uint CpuGetVersion(MireLix.C_AIOD_CPU* thisptr)
	{
		uint result = 49u;
		return result;
	}

	/// <summary>
	/// Returns 0 and writes none of width, height or stride, so callers should not read those
	/// outputs after this call.
	/// </summary>
	internal unsafe static uint CpuGetImageSize(MireLix.C_AIOD_CPU* thisptr, uint* width, uint* height, uint* stride)
	{
		uint result = 0u;
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CpuSetImage(MireLix.C_AIOD_CPU* thisptr, MireLix.AIODewarperImage* image)
	{
		bool result = false;
		return result;
	}

	internal unsafe static void CpuSetResourceDirectory(MireLix.C_AIOD_CPU* thisptr, sbyte* relative_dir)
	{
	}

	/// <summary>
	/// The user pointer is the C FILE handle. Element size 1 makes the return value the number of
	/// bytes read, which is below size at end of file or on error.
	/// </summary>
	internal unsafe static int ReadStreamCallback(void* user, sbyte* data, int size)
	{
		int result = (int)fread(data, 1uL, (ulong)size, (_iobuf*)user);
		return result;
	}

	/// <summary>
	/// Skips n bytes forward, or backward if n is negative, relative to the current position.
	/// </summary>
	internal unsafe static void SkipStreamCallback(void* user, int n)
	{
		fseek((_iobuf*)user, n, 1);
	}

	/// <summary>
	/// Returns feof's result, which is nonzero once a read has hit end of file.
	/// </summary>
	internal unsafe static int StreamAtEnd(void* user)
	{
		int result = feof((_iobuf*)user);
		return result;
	}

	internal unsafe static sbyte* stbi_failure_reason()
	{
		sbyte* result = failureReason;
		return result;
	}

	/// <summary>
	/// Stores the message pointer without copying it, so the string must outlive later calls to
	/// stbi_failure_reason. Returns 0 so callers can return its result directly as their failure
	/// value.
	/// </summary>
	internal unsafe static int SetFailureReason(sbyte* str)
	{
		failureReason = str;
		int result = 0;
		return result;
	}

	/// <summary>
	/// Memory from here comes from malloc and must be released with stbi_image_free, which calls
	/// free, not with the operator-new based deallocators above.
	/// </summary>
	internal unsafe static void* AllocateBuffer(ulong size)
	{
		void* result = malloc(size);
		return result;
	}

	internal unsafe static void stbi_image_free(void* retval_from_stbi_load)
	{
		free(retval_from_stbi_load);
	}

	internal static void stbi_set_flip_vertically_on_load(int flag_true_if_should_flip)
	{
		flipVerticallyOnLoad = flag_true_if_should_flip;
	}

	internal static void stbi_ldr_to_hdr_gamma(float gamma)
	{
		ldrToHdrGamma = gamma;
	}

	internal static void stbi_ldr_to_hdr_scale(float scale)
	{
		ldrToHdrScale = scale;
	}

	/// <summary>
	/// Stores the reciprocal of the given gamma. For example a gamma of 2.2 is stored as about
	/// 0.4545.
	/// </summary>
	internal static void stbi_hdr_to_ldr_gamma(float gamma)
	{
		hdrToLdrGamma = (float)(1.0 / (double)gamma);
	}

	/// <summary>
	/// Stores the reciprocal too. For example a scale of 2 is stored as 0.5.
	/// </summary>
	internal static void stbi_hdr_to_ldr_scale(float scale)
	{
		hdrToLdrScale = (float)(1.0 / (double)scale);
	}

	internal unsafe static int ReadUInt16BigEndian(stbi__context* s)
	{
		// C# evaluates operands left to right, so the first byte read becomes the high byte. Bytes
		// 0x12 then 0x34 give 0x1234.
		int result = (ReadByte(s) << 8) + ReadByte(s);
		return result;
	}

	internal unsafe static uint ReadUInt32BigEndian(stbi__context* s)
	{
		// Combines two big-endian halves, with the first read as the upper 16 bits. Bytes 12 34 56
		// 78 give 0x12345678.
		uint result = (uint)(ReadUInt16BigEndian(s) << 16) + (uint)ReadUInt16BigEndian(s);
		return result;
	}

	internal unsafe static int ReadUInt16LittleEndian(stbi__context* s)
	{
		// The first byte read is the low byte. Bytes 0x12 then 0x34 give 0x3412.
		int result = ReadByte(s) + (ReadByte(s) << 8);
		return result;
	}

	internal unsafe static uint ReadUInt32LittleEndian(stbi__context* s)
	{
		// Combines two little-endian halves, with the first read as the lower 16 bits. Bytes 78 56
		// 34 12 give 0x12345678.
		uint result = (uint)ReadUInt16LittleEndian(s) + (uint)(ReadUInt16LittleEndian(s) << 16);
		return result;
	}

	internal static byte ComputeLuma(int r, int g, int b)
	{
		// The weights 77, 150 and 29 add up to 256, so shifting right by 8 divides by 256. White
		// (255, 255, 255) gives 255*256 >> 8 = 255, and pure green 255 gives 149.
		byte result = (byte)(r * 77 + g * 150 + 29 * b >> 8);
		return result;
	}

	/// <summary>
	/// A single unsigned comparison catches both negatives and values above 255, because a negative
	/// int becomes a huge uint. For example -3 gives 0, 300 gives 255 and 200 passes through as
	/// 200.
	/// </summary>
	internal static byte ClampToByte(int x)
	{
		byte result = (byte)x;
		if ((uint)x > 255u)
		{
			if (x < 0)
			{
				result = 0;
			}
			else if (x > 255)
			{
				result = byte.MaxValue;
			}
		}
		return result;
	}

	internal unsafe static byte* ResampleRowCopy(byte* @out, byte* in_near, byte* in_far, int w, int hs)
	{
		byte* result = in_near;
		return result;
	}

	internal static int BitReverse16(int n)
	{
		// Reverses the low 16 bits by swapping neighbouring bits, then pairs, then nibbles, then
		// bytes. Bits above 16 are dropped by the masks, so an input of 1 gives 0x8000.
		n = ((n & 0xAAAA) >> 1) | ((n & 0x5555) << 1);
		n = ((n & 0xCCCC) >> 2) | ((n & 0x3333) << 2);
		n = ((n & 0xF0F0) >> 4) | ((n & 0xF0F) << 4);
		n = ((n & 0xFF00) >> 8) | ((n & 0xFF) << 8);
		int result = n;
		return result;
	}

	internal static int BitReverse(int v, int bits)
	{
		// Reverses all 16 bits, then shifts right so only the lowest `bits` bits, reversed,
		// remain. With v = 1 and bits = 3, 0x8000 >> 13 gives 4 (binary 100). bits must be between
		// 1 and 16.
		int result = BitReverse16(v) >> 16 - bits;
		return result;
	}

	internal unsafe static sbyte* stbi_zlib_decode_malloc(sbyte* buffer, int len, int* outlen)
	{
		// Delegates with a starting output size guess of 16384 bytes. outlen receives the decoded
		// length.
		sbyte* result = stbi_zlib_decode_malloc_guesssize(buffer, len, 16384, outlen);
		return result;
	}

	/// <summary>
	/// Predicts from left (a), above (b) and upper-left (c) by choosing whichever is closest to a +
	/// b - c, preferring a, then b, on ties. Example: a 10, b 20, c 15 gives p 15 with distances 5,
	/// 5 and 0, so c (15) is returned.
	/// </summary>
	internal static int PaethPredictor(int a, int b, int c)
	{
		int result;
		int p = a + b - c;
		int pa = abs(p - a);
		int pb = abs(p - b);
		int pc = abs(p - c);
		if (pa <= pb && pa <= pc)
		{
			result = a;
		}
		else if (pb <= pc)
		{
			result = b;
		}
		else
		{
			result = c;
		}
		return result;
	}

	internal static void stbi_set_unpremultiply_on_load(int flag_true_if_should_unpremultiply)
	{
		unpremultiplyOnLoad = flag_true_if_should_unpremultiply;
	}

	internal static void stbi_convert_iphone_png_to_rgb(int flag_true_if_should_convert)
	{
		convertIphonePngToRgb = flag_true_if_should_convert;
	}

	/// <summary>
	/// Probes the header, then rewinds whatever the result, so the stream is back at its start for
	/// the next probe or the real decoder. TestBmp, TestPic, TestGif and TestHdr follow the same
	/// pattern.
	/// </summary>
	internal unsafe static int TestPng(stbi__context* s)
	{
		int result = TestPngCore(s);
		Rewind(s);
		return result;
	}

	/// <summary>
	/// After two fixed signature bytes it skips 4 + 2 + 2 + 4 = 12 bytes of file-header fields. It
	/// then accepts the image only when the next 32-bit little-endian value is one of the five
	/// listed header sizes. It does not rewind; TestBmp does that.
	/// </summary>
	internal unsafe static int TestBmpCore(stbi__context* s)
	{
		int result;
		if (ReadByte(s) != 66)
		{
			result = 0;
		}
		else if (ReadByte(s) != 77)
		{
			result = 0;
		}
		else
		{
			ReadUInt32LittleEndian(s);
			ReadUInt16LittleEndian(s);
			ReadUInt16LittleEndian(s);
			ReadUInt32LittleEndian(s);
			switch (ReadUInt32LittleEndian(s))
			{
			case 12u:
			case 40u:
			case 56u:
			case 108u:
			case 124u:
				result = 1;
				break;
			default:
				result = 0;
				break;
			}
		}
		return result;
	}

	internal unsafe static int TestBmp(stbi__context* s)
	{
		int result = TestBmpCore(s);
		Rewind(s);
		return result;
	}

	/// <summary>
	/// Returns the index of the highest set bit, or -1 for 0, using a binary search over halving
	/// widths. Example: 4096 fails the 65536 test, then adds 8 (z becomes 16) and adds 4 (z becomes
	/// 1), giving 12.
	/// </summary>
	internal static int HighBit(uint z)
	{
		int bit = 0;
		int result;
		if (z == 0)
		{
			result = -1;
		}
		else
		{
			if (z >= 65536)
			{
				bit += 16;
				z >>= 16;
			}
			if (z >= 256)
			{
				bit += 8;
				z >>= 8;
			}
			if (z >= 16)
			{
				bit += 4;
				z >>= 4;
			}
			if (z >= 4)
			{
				bit += 2;
				z >>= 2;
			}
			if (z >= 2)
			{
				bit++;
				z >>= 1;
			}
			result = bit;
		}
		return result;
	}

	internal static int BitCount(uint a)
	{
		// Counts set bits in parallel, summing 2-bit, then 4-bit, then byte fields. The final mask
		// keeps the total, which is at most 32. For example 0xFF gives 8 and 0xF0F0 gives 8.
		a = (a & 0x55555555) + ((a >> 1) & 0x55555555);
		a = (a & 0x33333333) + ((a >> 2) & 0x33333333);
		a = (a + (a >> 4)) & 0xF0F0F0Fu;
		a += a >> 8;
		a += a >> 16;
		int result = (int)a & 0xFF;
		return result;
	}

	/// <summary>
	/// Moves a masked field so its top bit lands at bit 7 (a negative shift means shift left). It
	/// then repeats the value downward every `bits` positions to fill 8 bits. Example: a 5-bit 31
	/// with shift -3 becomes 248, and adding 248 &gt;&gt; 5 = 7 gives 255.
	/// </summary>
	internal static int ShiftSigned(int v, int shift, int bits)
	{
		int offset = 0;
		if (shift < 0)
		{
			v <<= -shift;
		}
		else
		{
			v >>= shift;
		}
		int sum = v;
		for (offset = bits; offset < 8; offset += bits)
		{
			sum += v >> offset;
		}
		int result = sum;
		return result;
	}

	/// <summary>
	/// Reads the header in order: byte 0 is skipped, byte 1 must be 0 or 1, and byte 2 must be one
	/// of six listed image types. Nine more bytes are then skipped before reading width and height
	/// as little-endian 16-bit values. Each of x, y and comp is written only when non-null.
	/// </summary>
	internal unsafe static int GetTgaInfo(stbi__context* s, int* x, int* y, int* comp)
	{
		ReadByte(s);
		int result;
		if (ReadByte(s) > 1)
		{
			Rewind(s);
			result = 0;
		}
		else
		{
			int num = ReadByte(s);
			switch (num)
			{
			case 1:
			case 2:
			case 3:
			case 9:
			case 10:
			case 11:
			{
				Skip(s, 9);
				int width = ReadUInt16LittleEndian(s);
				if (width < 1)
				{
					Rewind(s);
					result = 0;
				}
				else
				{
					int height = ReadUInt16LittleEndian(s);
					if (height < 1)
					{
						Rewind(s);
						result = 0;
						break;
					}
					num = ReadByte(s);
					switch (num)
					{
					case 8:
					case 16:
					case 24:
					case 32:
					{
						// Components equal bits per pixel divided by 8. For example 24 gives 3, 32
						// gives 4 and 8 gives 1.
						int bitsPerPixel = num;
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
							*comp = bitsPerPixel / 8;
						}
						result = 1;
						break;
					}
					default:
						Rewind(s);
						result = 0;
						break;
					}
				}
				break;
			}
			default:
				result = 0;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Applies the same rules as GetTgaInfo to the same bytes, but consumes the 9 bytes after the
	/// type as individual fields. Width or height 0 rejects the file; the two 16-bit reads only
	/// reject 0.
	/// </summary>
	internal unsafe static int TestTgaCore(stbi__context* s)
	{
		ReadByte(s);
		int result;
		if (ReadByte(s) > 1)
		{
			result = 0;
		}
		else
		{
			int num = ReadByte(s);
			switch (num)
			{
			case 1:
			case 2:
			case 3:
			case 9:
			case 10:
			case 11:
				ReadUInt16BigEndian(s);
				ReadUInt16BigEndian(s);
				ReadByte(s);
				ReadUInt16BigEndian(s);
				ReadUInt16BigEndian(s);
				if (ReadUInt16BigEndian(s) < 1)
				{
					result = 0;
				}
				else if (ReadUInt16BigEndian(s) < 1)
				{
					result = 0;
				}
				else
				{
					num = ReadByte(s);
					switch (num)
					{
					case 8:
					case 16:
					case 24:
					case 32:
						Rewind(s);
						result = 1;
						break;
					default:
						Rewind(s);
						result = 0;
						break;
					}
				}
				break;
			default:
				result = 0;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Compares the first four bytes, read big-endian, with one fixed signature value, then always
	/// rewinds.
	/// </summary>
	internal unsafe static int TestPsd(stbi__context* s)
	{
		int result = ((ReadUInt32BigEndian(s) == 943870035) ? 1 : 0);
		Rewind(s);
		return result;
	}

	internal unsafe static int TestPic(stbi__context* s)
	{
		int result = TestPicCore(s);
		Rewind(s);
		return result;
	}

	/// <summary>
	/// Accepts only when four fixed bytes are followed by one of two allowed bytes and then a last
	/// fixed byte. The checks short-circuit, so reading stops at the first mismatch.
	/// </summary>
	internal unsafe static int TestGifCore(stbi__context* s)
	{
		int result;
		if (ReadByte(s) != 71 || ReadByte(s) != 73 || ReadByte(s) != 70 || ReadByte(s) != 56)
		{
			result = 0;
		}
		else
		{
			switch (ReadByte(s))
			{
			case 57:
			case 55:
				if (ReadByte(s) != 97)
				{
					result = 0;
				}
				else
				{
					result = 1;
				}
				break;
			default:
				result = 0;
				break;
			}
		}
		return result;
	}

	internal unsafe static int TestGif(stbi__context* s)
	{
		int result = TestGifCore(s);
		Rewind(s);
		return result;
	}

	internal unsafe static int GetGifInfo(stbi__context* s, int* x, int* y, int* comp)
	{
		int result = GetGifInfoCore(s, x, y, comp);
		return result;
	}

	internal unsafe static int TestHdr(stbi__context* s)
	{
		int result = TestHdrCore(s);
		Rewind(s);
		return result;
	}

	/// <summary>
	/// x, y and comp are written without null checks, so callers must pass valid pointers. After
	/// the two signature bytes it skips 12 bytes to reach the header size.
	/// </summary>
	internal unsafe static int GetBmpInfo(stbi__context* s, int* x, int* y, int* comp)
	{
		int result;
		if (ReadByte(s) != 66 || ReadByte(s) != 77)
		{
			Rewind(s);
			result = 0;
		}
		else
		{
			Skip(s, 12);
			uint headerSize = ReadUInt32LittleEndian(s);
			switch (headerSize)
			{
			case 12u:
			case 40u:
			case 56u:
			case 108u:
			case 124u:
				// The smallest header size stores width and height as 16-bit values; every other
				// accepted size stores them as 32-bit values.
				if (headerSize == 12)
				{
					*x = ReadUInt16LittleEndian(s);
					*y = ReadUInt16LittleEndian(s);
				}
				else
				{
					*x = (int)ReadUInt32LittleEndian(s);
					*y = (int)ReadUInt32LittleEndian(s);
				}
				// The plane count must be exactly 1. Components are bits per pixel divided by 8,
				// so 24 gives 3 and 32 gives 4.
				if (ReadUInt16LittleEndian(s) != 1)
				{
					Rewind(s);
					result = 0;
				}
				else
				{
					*comp = ReadUInt16LittleEndian(s) / 8;
					result = 1;
				}
				break;
			default:
				Rewind(s);
				result = 0;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Checks the signature, then version 1, skips 6 bytes, and requires a channel count from 0 to
	/// 16. Height is read before width, then a depth of 8 and a mode value of 3 are required. comp
	/// is always 4 on success whatever the channel count.
	/// </summary>
	internal unsafe static int GetPsdInfo(stbi__context* s, int* x, int* y, int* comp)
	{
		int result;
		if (ReadUInt32BigEndian(s) != 943870035)
		{
			Rewind(s);
			result = 0;
		}
		else if (ReadUInt16BigEndian(s) != 1)
		{
			Rewind(s);
			result = 0;
		}
		else
		{
			Skip(s, 6);
			int channelCount = ReadUInt16BigEndian(s);
			if (channelCount < 0 || channelCount > 16)
			{
				Rewind(s);
				result = 0;
			}
			else
			{
				*y = (int)ReadUInt32BigEndian(s);
				*x = (int)ReadUInt32BigEndian(s);
				if (ReadUInt16BigEndian(s) != 8)
				{
					Rewind(s);
					result = 0;
				}
				else if (ReadUInt16BigEndian(s) != 3)
				{
					Rewind(s);
					result = 0;
				}
				else
				{
					*comp = 4;
					result = 1;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Accepts when byte 0 is 80 and byte 1 is 53 or 54. On success the two bytes stay consumed;
	/// only a rejection rewinds.
	/// </summary>
	internal unsafe static int TestPnm(stbi__context* s)
	{
		int result;
		sbyte c = (sbyte)ReadByte(s);
		sbyte c2 = (sbyte)ReadByte(s);
		if (c == 80 && (c2 == 53 || c2 == 54))
		{
			result = 1;
		}
		else
		{
			Rewind(s);
			result = 0;
		}
		return result;
	}

	/// <summary>
	/// Returns 1 for space and for character codes 9 to 13; everything else, including 0, is not a
	/// space.
	/// </summary>
	internal static int IsSpace(sbyte c)
	{
		int result;
		switch (c)
		{
		case 13:
		case 32:
		case 9:
		case 10:
		case 11:
		case 12:
			result = 1;
			break;
		default:
			result = 0;
			break;
		}
		return result;
	}

	/// <summary>
	/// *c holds the current character. The loop reads further bytes until a non-space appears or
	/// the stream ends, leaving that character in *c.
	/// </summary>
	internal unsafe static void SkipSpace(stbi__context* s, sbyte* c)
	{
		while (AtEnd(s) == 0 && IsSpace(*c) != 0)
		{
			*c = (sbyte)ReadByte(s);
		}
	}

	internal static int IsDigit(sbyte c)
	{
		int result = ((48 <= c && c <= 57) ? 1 : 0);
		return result;
	}

	/// <summary>
	/// Accumulates decimal digits starting from the character already in *c. Example: "42 " gives
	/// 4, then 42, and stops with *c holding the space. If *c is not a digit, the result is 0 and
	/// nothing is read.
	/// </summary>
	internal unsafe static int ReadInteger(stbi__context* s, sbyte* c)
	{
		int value = 0;
		while (AtEnd(s) == 0 && IsDigit(*c) != 0)
		{
			value = value * 10 + (*c - 48);
			*c = (sbyte)ReadByte(s);
		}
		int result = value;
		return result;
	}

	/// <summary>
	/// Used when cleanup after a failed load itself throws. Both the original and the cleanup
	/// exception travel in the thrown exception.
	/// </summary>
	internal static void ThrowNestedLoadException(Exception innerException, Exception nestedException)
	{
		throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowModuleLoadError(string errorMessage)
	{
		throw new ModuleLoadException(errorMessage);
	}

	internal static void ThrowModuleLoadErrorWithInner(string errorMessage, Exception innerException)
	{
		throw new ModuleLoadException(errorMessage, innerException);
	}

	/// <summary>
	/// Registers the handler with the module uninitializer, which calls it when the module is torn
	/// down. RegisterForUnloadEvents adds OnAppDomainUnload this way.
	/// </summary>
	internal static void RegisterUnloadHandler(EventHandler handler)
	{
		ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	/// <summary>
	/// Reports true only when the recorded native DllMain reason is greater than 1.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool __scrt_is_safe_for_managed_code()
	{
		int num;
		if (__scrt_native_dllmain_reason > 1)
		{
			num = 1;
		}
		else
		{
			num = 0;
		}
		return (byte)num != 0;
	}

	[SecuritySafeCritical]
	internal unsafe static int KeepCookieAlive(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	/// <summary>
	/// Returns true when the default domain is not yet initialised, or when native startup has
	/// finished but native vtables are not initialised and native startup state is still
	/// not_initialized.
	/// </summary>
	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ShouldRunExitCallbacks()
	{
		int num;
		if ((IsDefaultDomain() && !defaultDomainInitialized) || (IsNativeStartupComplete() && !nativeVtablesInitialized && __scrt_current_native_startup_state == __scrt_native_startup_state.__scrt_native_startup_not_initialized))
		{
			num = 1;
		}
		else
		{
			num = 0;
		}
		return (byte)num != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsAppDomainUnloading()
	{
		return isAppDomainUnloading;
	}

	/// <summary>
	/// The Reset* helpers below each restore one lifecycle field to its starting value: 0, false or
	/// Progress.Unknown.
	/// </summary>
	internal static void ResetUnloadRegistered()
	{
		unloadRegistered = 0;
	}

	internal static void ResetShutdownStarted()
	{
		shutdownStarted = 0;
	}

	internal static void ResetNativeStartupPending()
	{
		nativeStartupPending = false;
	}

	internal static void ResetInitProgress()
	{
		initProgress = Progress.Unknown;
	}

	internal static void ResetStartupProgress()
	{
		startupProgress = Progress.Unknown;
	}

	internal static void ResetRegistrationProgress()
	{
		registrationProgress = Progress.Unknown;
	}

	internal static void ResetUnloadProgress()
	{
		unloadProgress = Progress.Unknown;
	}

	/// <summary>
	/// Sets the load error message before starting work, so a failure inside
	/// InitializeDefaultDomainCore surfaces with this stage's text.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static void InitializeDefaultAppDomain(LanguageSupport* support)
	{
		SetLoadErrorMessage((gcroot<string>*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		InitializeDefaultDomainCore();
	}

	/// <summary>
	/// Same pattern: it records the stage message, then hooks OnAppDomainUnload so teardown runs
	/// when the module unloads.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void RegisterForUnloadEvents(LanguageSupport* support)
	{
		SetLoadErrorMessage((gcroot<string>*)support, "The C++ module failed to load during registration for the unload events.\n");
		RegisterUnloadHandler(OnAppDomainUnload);
	}

	[SecurityCritical]
	internal static void RunAppExitCallback()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Runs the exit callback, then clears initialisation flags. It ends native C runtime state
	/// with _cexit only when this module owns native startup, and then hands that ownership back.
	/// Always returns 0.
	/// </summary>
	[SecurityCritical]
	internal unsafe static int HandleExitCallback(void* cookie)
	{
		_exit_callback();
		defaultDomainInitialized = false;
		if (nativeStartupOwned)
		{
			_cexit();
			__scrt_current_native_startup_state = __scrt_native_startup_state.__scrt_native_startup_not_initialized;
			nativeStartupOwned = false;
		}
		nativeVtablesInitialized = false;
		return 0;
	}

	[SecurityCritical]
	[PrePrepareMethod]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void OnAppDomainUnload(object source, EventArgs arguments)
	{
		// Both conditions are needed: registration must have happened, and Interlocked.Exchange
		// lets exactly one caller see the old value 0. A second unload event therefore skips
		// everything.
		if (unloadRegistered != 0 && Interlocked.Exchange(ref shutdownStarted, 1) == 0)
		{
			// Decrement first and remember whether this was the last reference. Exit callbacks
			// always run, but the default domain is torn down only when the count reaches 0.
			bool lastReference = Interlocked.Decrement(ref moduleRefCount) == 0;
			RunAppExitCallback();
			if (lastReference)
			{
				UninitializeDefaultDomain();
			}
		}
	}

	/// <summary>
	/// Undoes the reference taken in LoadModuleSafely after a failed load. If that cleanup throws,
	/// the exception is wrapped together with the original load failure instead of replacing it.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void ReleaseOnLoadFailure(LanguageSupport* support, Exception innerException)
	{
		try
		{
			bool lastReference = Interlocked.Decrement(ref moduleRefCount) == 0;
			RunAppExitCallback();
			if (lastReference)
			{
				UninitializeDefaultDomain();
			}
		}
		catch (Exception primaryException)
		{
			ThrowNestedLoadException(innerException, primaryException);
		}
		catch
		{
			ThrowNestedLoadException(innerException, null);
		}
	}

	/// <summary>
	/// Gives the LanguageSupport block a fresh GC handle in its first 8 bytes. This must run before
	/// SetLoadErrorMessage or GetLoadErrorMessage use that slot.
	/// </summary>
	[SecurityCritical]
	internal unsafe static LanguageSupport* AllocHandleForModule(LanguageSupport* support)
	{
		AllocGcHandle((gcroot<string>*)support);
		return support;
	}

	[SecurityCritical]
	internal unsafe static void FreeHandleForModule(LanguageSupport* support)
	{
		FreeGcHandle((gcroot<string>*)support);
	}

	/// <summary>
	/// Sets a generic failure message, takes a module reference and runs initialisation. If
	/// anything throws, the reference is released and a ModuleLoadException is thrown carrying the
	/// message of the last stage reached.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void LoadModuleSafely(LanguageSupport* support)
	{
		bool active = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetLoadErrorMessage((gcroot<string>*)support, "The C++ module failed to load.\n");
			// The increment sits in a finally block of a constrained region, so it cannot be cut
			// short by an asynchronous interruption. The active flag then truthfully tells the
			// catch blocks whether a reference must be released.
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref moduleRefCount);
				active = true;
			}
			InitializeModuleCore(support);
		}
		catch (Exception innerException)
		{
			// Releases the reference only if it was actually taken, so a failure before the
			// increment does not drop the count below its true value.
			if (active)
			{
				ReleaseOnLoadFailure(support, innerException);
			}
			// Reads the message that the failing stage stored last. Stage helpers overwrite it as
			// loading progresses, so the error names the stage that failed.
			ThrowModuleLoadErrorWithInner(GetLoadErrorMessage((gcroot<string>*)support), innerException);
		}
		catch
		{
			if (active)
			{
				ReleaseOnLoadFailure(support, null);
			}
			ThrowModuleLoadErrorWithInner(GetLoadErrorMessage((gcroot<string>*)support), null);
		}
	}

	[SecuritySafeCritical]
	internal unsafe static string GetLoadErrorMessage(gcroot<string>* pNativeString)
	{
		// Treats the first 8 bytes of the block as a GCHandle and returns its target as a string.
		// Null is returned if no message was stored.
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)pNativeString);
		return (string)gCHandle.Target;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static gcroot<string>* SetLoadErrorMessage(gcroot<string>* pNativeString, string value)
	{
		// Replaces the target of the existing handle without allocating a new one, so
		// AllocGcHandle must have run first.
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)pNativeString);
		gCHandle.Target = value;
		return pNativeString;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeGcHandle(gcroot<string>* pNativeString)
	{
		// Frees the handle, then zeroes the slot so the stale handle value is not reused.
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)pNativeString);
		gCHandle.Free();
		*(long*)pNativeString = 0L;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static gcroot<string>* AllocGcHandle(gcroot<string>* pNativeString)
	{
		// Allocates a handle with a null target and stores its raw value in the slot.
		// SetLoadErrorMessage fills in the target later.
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(long*)pNativeString = (long)intPtr.ToPointer();
		return pNativeString;
	}

	/// <summary>
	/// Widens the element count to ulong and forwards to the overload that destroys `count`
	/// elements of `size` bytes each with the given destructor.
	/// </summary>
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void __ehvec_dtor(void* ptr, ulong size, int count, delegate*<void*, void> destructor)
	{
		__ehvec_dtor(ptr, size, (ulong)count, destructor);
	}

	/// <summary>
	/// Rebuilds the GCHandle from the stored raw pointer and returns it boxed, or returns null when
	/// no handle is stored.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static ValueType GetFiberValue()
	{
		if (fiberCookieHandle != null)
		{
			IntPtr value = new IntPtr(fiberCookieHandle);
			return (ValueType)GCHandle.FromIntPtr(value);
		}
		return null;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void SetFiberValue(object value)
	{
		fiberCookieHandle = null;
		StoreFiberValue(value);
	}

	/// <summary>
	/// True when a fiber lock object exists. EnterFiberScope, TryEnterFiberLock and
	/// TryExitFiberLock use this test.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasFiberValue()
	{
		int num;
		if (GetFiberLockObject() == null)
		{
			num = 0;
		}
		else
		{
			num = 1;
		}
		return (byte)num != 0;
	}

	/// <summary>
	/// Creates the shared lock object on the first entry and restarts the depth at 0, then counts
	/// this entry. Two nested entries give a depth of 2.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void EnterFiberScope()
	{
		if (!HasFiberValue())
		{
			SetFiberValue(new object());
			fiberRefCount = 0;
		}
		fiberRefCount++;
	}

	/// <summary>
	/// Decrements the depth and clears the shared value when it reaches 0. Calling this without a
	/// matching EnterFiberScope drives the depth negative.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void ExitFiberScope()
	{
		fiberRefCount--;
		if (fiberRefCount == 0)
		{
			ClearFiberValue();
		}
	}

	/// <summary>
	/// Locks the shared fiber object with Monitor. The same thread must later call ExitFiberLock,
	/// because Monitor tracks ownership per thread.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void EnterFiberLock()
	{
		Monitor.Enter(GetFiberLockObject());
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void ExitFiberLock()
	{
		Monitor.Exit(GetFiberLockObject());
	}

	/// <summary>
	/// Takes the lock only when the shared object exists and reports whether it did, so callers
	/// pair it with TryExitFiberLock only on true.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryEnterFiberLock()
	{
		bool result = false;
		if (HasFiberValue())
		{
			EnterFiberLock();
			result = true;
		}
		return result;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryExitFiberLock()
	{
		bool result = false;
		if (HasFiberValue())
		{
			ExitFiberLock();
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Enters a scope, then reports whether the shared value now exists. The exit-list initialisers
	/// rely on this result.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryEnterFiberScope()
	{
		EnterFiberScope();
		return HasFiberValue();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void LeaveFiberScope()
	{
		ExitFiberScope();
	}

	/// <summary>
	/// Allocates 256 bytes of unmanaged memory for an empty process exit list: begin equals end and
	/// the capacity is 32 eight-byte entries. The begin pointer is stored encoded. Returns 1 on
	/// success and 0 when no fiber scope could be entered.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		int result = 0;
		if (true == TryEnterFiberScope())
		{
			IntPtr intPtr = Marshal.AllocHGlobal(256);
			onExitBegin = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
			onExitEnd = onExitBegin;
			exitListSize = 32uL;
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Same setup as _initatexit_m for the app-domain list, but it returns 1 even when the scope
	/// could not be entered and nothing was allocated.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static int _initatexit_app_domain()
	{
		if (true == TryEnterFiberScope())
		{
			IntPtr intPtr = Marshal.AllocHGlobal(256);
			__onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32uL;
		}
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(ThisModule).Module.ModuleHandle;
	}

	/// <summary>
	/// Treats the pointer value as a 32-bit metadata token, resolves it against this module, and
	/// returns the compiled method's entry address as a function pointer.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		RuntimeMethodHandle runtimeMethodHandle = GetThisModuleHandle().ResolveMethodHandle((int)(void*)methodToken);
		IntPtr functionPointer = runtimeMethodHandle.GetFunctionPointer();
		return (delegate*<void*>)(void*)functionPointer;
	}
}
