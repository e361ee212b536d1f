using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using log4net;

namespace SYLANIX.SafeZoneSdk
{
  /// <summary>
  /// This class wraps a native shared-memory output stream identified by _id. Dispose must be
  /// called to release the native stream.
  /// </summary>
  public sealed class OutputStream : IDisposable
  {
    private static readonly ILog MLog = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private readonly int _id;

    /// <summary>
    /// This holds the code from the most recent native call, and GetLastErrorMessage reads it.
    /// </summary>
    private int _lastResultCode;

    /// <summary>
    /// These mirror the negative codes returned by the native library. Zero means success.
    /// </summary>
    private enum EErrorCode
    {
      Ok = 0,
      UnsupportedChannel = -1, // The stream type requested is not supported by the mjpeg sub-layer
      ChannelOpenFailed = -2, // Failed opening an existing output stream
      MemoryAllocationProblem = -3, // Not enough memory
      BadUriFormat = -4, // The requested URI does not respect the expected syntax
      UnknownStream = -5, // The identifier passed by the caller is not valid
      ChannelClosed = -6, // Someone attempted to write into a closed stream
      EmitterStopped = -7, // Someone attempted to open an existing output stream. We were unable to pair with it, this is because it is not hosted within an emitter process that has received a call to start()
      BadImageFormat = -8, // The PutFrame() format does not describe a valid color space format (check the EPixelFormat enum from this file)
      InvalidDataSize = -9, // Buffer length mismatches the given width/height/format
      TooLargeDataSize = -10, // Incoming image is too big for preallocated buffer of this stream (try to increase the maxBuffer parameter to Create())
    }

    public enum EStreamType
    {
      SharedMemory // Since v2, this is the only valid stream type and corresponds to the legacy://identifier_of_shared_memory scheme
    }

    public enum EPixelFormat
    {
      // -------------------------------------------------------------------------------------------------------
      // For information a 320x240 frame of EPixelFormat.Bgr24 has an overall buffer size of 320*240*3 = 230400
      // -------------------------------------------------------------------------------------------------------
      Bgr24 = 1, // The most common format is Bgr24: it maps in memory each pixels to 3 consecutive bytes:
      // the leftmost byte corresponds to the blue channel
      // the intermediate byte corresponds to the green channel
      // the rightmost byte corresponds to the red channel
      Rgb24,  // Each pixel is a color encoded within a suite of 3 bytes having in the leftmost byte the red channel value,
      // the value of the green channel in the middle and the blue channel value in the rightmost byte

      Bgra32, // This alpha format maps into memory a pixel the leftmost byte maps the blue channel,
      // then bytes follow  in memory as usual but the rightmost byte - which is 4th one - contains
      // the alpha channel value: this is the fraction of pixel transparency
      Rgba32,
    }

    static OutputStream()
    {
      // The native library is 32-bit only, so loading in a 64-bit process is refused before any
      // native call.
      if (Environment.Is64BitProcess)
      {
        throw new ApplicationException("This application cannot be run in x64 mode.");
      }

      var prefix = Path.GetDirectoryName(typeof(OutputStream).Assembly.Location);
      var suffix = "x86";

      MLog.Info("[DB] SafeZoneSdk release " + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion + ": setting " + Path.Combine(prefix, suffix) + " as path for searching for native DLLs");
      // The native DLL is searched for in the "x86" folder next to this assembly. This must run
      // before the first NativeMethods call resolves the DLL.
      NativeMethods.SetDllDirectory(Path.Combine(prefix, suffix));
    }

    public OutputStream(EStreamType iStreamType, int iMaxBufferSize, string iExistingUri = "")
    {
      // An empty URI passes a null pointer, which the native side receives in place of a URI. A
      // non-empty URI is passed as an ANSI copy in unmanaged memory, released after the call.
      var ptrUri = string.IsNullOrEmpty(iExistingUri) ? IntPtr.Zero : Marshal.StringToHGlobalAnsi(iExistingUri);

      _id = NativeMethods.DB_OS_Create((int)iStreamType, (uint)iMaxBufferSize, ptrUri);
      Marshal.FreeHGlobal(ptrUri);

      // A negative id is an error code, not a stream, so it is stored to let GetLastErrorMessage
      // describe it.
      if (_id < 0)
      {
        _lastResultCode = _id;

        MLog.Error($"An error occurred ({_id} = {GetLastErrorMessage()}) while creating new stream by thread {Thread.CurrentThread.ManagedThreadId} with max size = {iMaxBufferSize} and URI {GetUri()}");
        throw new ApplicationException(Marshal.PtrToStringAnsi(NativeMethods.DB_OS_GetErrorMessage(_id)));
      }

      MLog.Info($"[OutputStream id={_id}] New output stream created by thread {Thread.CurrentThread.ManagedThreadId} with max size = {iMaxBufferSize} and URI {GetUri()}");
    }

    public void Dispose()
    {
      // The outcome is only logged. Dispose never throws.
      _lastResultCode = NativeMethods.DB_OS_Destroy(_id);

      if (_lastResultCode == 0)
      {
        MLog.Info($"[OutputStream id={_id}] OutputStream has been successfully disposed");
      }
      else
      {
        MLog.Error($"[OutputStream id={_id}] Error {_lastResultCode} ({GetLastErrorMessage()}) occurred while disposing OutputStream");
      }
    }

    public bool PutFrame(byte[] iPixelBuffer, int iImageWidth, int iImageHeight, EPixelFormat iPixelFormat, List<Tuple<string, string>> iExtraData)
    {
      // _____ Format the extra fields so that they can be processed by the C++ library
      string strExtraData = iExtraData.Aggregate("", (current, tuple) => current + (tuple.Item1 + "=" + tuple.Item2 + ";"));

      // _____ Remove the trailing semi-colon
      if (strExtraData.Length > 0) strExtraData = strExtraData.Remove(strExtraData.Length - 1);

      // An empty list sends a null pointer instead of an empty string.
      IntPtr unmanagedStr = (strExtraData.Length > 0) ? Marshal.StringToHGlobalAnsi(strExtraData) : IntPtr.Zero;

      // The buffer length is passed so the native side can check it against width × height ×
      // format. For example, Bgr24 at 320×240 needs 230400 bytes. A mismatch returns
      // InvalidDataSize, and data too large for the stream returns TooLargeDataSize. The buffer is
      // pinned so the garbage collector cannot move it during the call.
      var pinnedBuffer = GCHandle.Alloc(iPixelBuffer, GCHandleType.Pinned);
      try
      {
        _lastResultCode = NativeMethods.DB_OS_PutFrame(_id, Marshal.UnsafeAddrOfPinnedArrayElement(iPixelBuffer, 0), iPixelBuffer.Length, iImageWidth, iImageHeight, (int)iPixelFormat, unmanagedStr);
      }
      finally
      {
        pinnedBuffer.Free();
        Marshal.FreeHGlobal(unmanagedStr);
      }

      if (0 != _lastResultCode)
      {
        MLog.Error($"[OutputStream id={_id}] PutFrame() returned error code {_lastResultCode} = {GetLastErrorMessage()}");
      }

      // Failures are reported by the return value, not by an exception.
      return (0 == _lastResultCode);
    }

    public string GetUri()
    {
      return Marshal.PtrToStringAnsi(NativeMethods.DB_OS_GetURI(_id));
    }

    public string GetLastErrorMessage()
    {
      return Marshal.PtrToStringAnsi(NativeMethods.DB_OS_GetErrorMessage(_lastResultCode));
    }
  }
}
