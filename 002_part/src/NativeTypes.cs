// Native types of the mixed image that Module1 only points at. Their layout lives in native code,
// so they are declared empty.
namespace std
{
	/// <summary>
	/// These have no fields because managed code only passes pointers to them, such as
	/// std._String_val* and std.exception* in Module1's extern signatures. Nothing should be
	/// allocated or read through them in managed code.
	/// </summary>
	internal struct _Vector_val { }
	internal struct _String_alloc { }
	/// <summary>
	/// The type parameters only make each instantiation a distinct type; nothing inside uses T1 or
	/// T2.
	/// </summary>
	internal struct _Compressed_pair<T1, T2> { }

	internal struct _String_val
	{
		internal struct _Bxty { }
	}

	internal struct allocator<T> { }
	internal struct basic_string { }
	internal struct bi { }
	internal struct bv { }
	internal struct exception_ptr { }
	internal struct exception { }
	internal struct runtime_error { }
	internal struct bad_cast { }
	internal struct _System_error { }
	internal struct system_error { }

	internal struct ios_base
	{
		internal struct failure { }
	}

	internal struct _Container_base0 { }
	internal struct _Container_base12 { }
	internal struct _Container_proxy { }
	internal struct _Iterator_base12 { }
	internal struct _One_then_variadic_args_t { }
	internal struct _Zero_then_variadic_args_t { }
	internal struct _Really_trivial_ptr_iterator_tag { }
	/// <summary>
	/// Module1.GetByteDistanceCore takes this by value purely as a tag; it carries no data.
	/// </summary>
	internal struct random_access_iterator_tag { }
}

namespace MireLix
{
	internal struct IAIODewarperIfc { }
	internal struct C_AIOD_CPU { }
	internal struct AIODewarperImage { }
	/// <summary>
	/// No members are declared, so any value of this enum is an unnamed underlying integer.
	/// </summary>
	internal enum _EDewarpingMode { }
}

namespace ixdalin.security.dewarping
{
	internal struct PanTiltZoom { }
	internal struct Point { }
	internal struct Rectangle { }
	internal struct Image { }
	internal enum ReturnCode { }
	internal struct IConfiguration { }
	internal struct IDewarperWithPtz { }
	internal struct IDewarper { }
	internal struct PtzConverter { }

	/// <summary>
	/// Only the nested Type enum is declared; the outer struct just scopes it.
	/// </summary>
	internal struct CameraMounting
	{
		internal enum Type { }
	}

	internal struct FactoryReturnCode
	{
		internal enum Type { }
	}

	internal struct _iobuf { }
	internal struct _stat64i32 { }
	internal struct stat { }
	internal struct _RTL_CRITICAL_SECTION { }
	internal struct _EXCEPTION_POINTERS { }
	internal struct __std_exception_data { }
	internal struct HWND__ { }
	internal struct HINSTANCE__ { }
	internal struct IDXGIAdapter { }
	internal struct ID3D11Device { }
	internal struct ID3D11DeviceContext { }
	internal enum D3D_DRIVER_TYPE { }
	internal enum D3D_FEATURE_LEVEL { }
}
