/*
 * Wraps a native device library that ships in three builds (32-bit, 64-bit and one name without an
 * architecture suffix) behind one set of internal static methods. Each wrapper chooses one of
 * three P/Invoke bindings on every call: platforms other than Win32NT use the unsuffixed library,
 * and otherwise pointer size picks the 64-bit or 32-bit one. Every native call that returns a
 * status code goes through CheckError, which turns any nonzero code into an IOException carrying
 * the library's error text. Results come back through ref parameters or fixed-capacity
 * StringBuilder buffers, which the wrappers return as plain values. BlOpen yields an int handle of
 * the kind every per-device wrapper takes as its first argument.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace BeastLink {
	/// <summary>
	/// Has no fields, so no state is kept on the managed side between calls, and the platform
	/// checks are evaluated again on every call.
	/// </summary>
	internal static class SystemConnector
	{
		const string Prefix	= "beastlink";
		const string Version = "1.0";
		/// <summary>
		/// Concatenates to "beastlink-1.0-x86.dll". The three names differ only in their suffix,
		/// and each entry point below is bound once against each name.
		/// </summary>
		const string DLLx86 = Prefix+"-"+Version+"-x86.dll";
		const string DLLx64 = Prefix+"-"+Version+"-x86_64.dll";
		/// <summary>
		/// The unsuffixed name is the one loaded whenever IsNoArch is true, regardless of pointer
		/// size.
		/// </summary>
		const string DLLNoA = Prefix+"-"+Version+".dll";

		/// <summary>
		/// CheckError compares only against this value. Any other return code raises an exception,
		/// including the -1 values below.
		/// </summary>
		internal const int BL_SUCCESS = 0;
		internal const int BL_FAILED = -1;
		internal const int BL_INVALID_DEVICE = -1;
		/// <summary>
		/// Capacity given to every StringBuilder handed to the native side: error text, user id,
		/// serial number and derivate info.
		/// </summary>
		internal const int BL_IF_BUFFER_SIZE = 16384;
		/// <summary>
		/// Value for the flags argument of BlReadBlock and BlWriteBlock. The wrappers pass flags
		/// through unchanged and never set this themselves.
		/// </summary>
		internal const int BL_FLAG_CONST_ADDR = 1;

		#region PInvokes

		/// <summary>
		/// Every native function has three declarations that differ only in library name. Cdecl
		/// must match how the native functions clean the stack. CharSet.Ansi marshals strings and
		/// StringBuilders as single-byte narrow strings. The runtime resolves a library on the
		/// first call into it, so only the variant chosen at run time has to be present.
		/// </summary>
		[DllImport(DLLx86, EntryPoint = "BlGetLastErrorText",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern void BlGetLastErrorText86(int errorCode, StringBuilder text);

		[DllImport(DLLx64, EntryPoint = "BlGetLastErrorText",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern void BlGetLastErrorText64(int errorCode, StringBuilder text);

		[DllImport(DLLNoA, EntryPoint = "BlGetLastErrorText",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern void BlGetLastErrorTextNA(int errorCode, StringBuilder text);

		/// <summary>
		/// Unlike the other bindings, this one returns void. The wrapper therefore has no status
		/// code to check.
		/// </summary>
		[DllImport(DLLx86, EntryPoint = "BlGetVersion",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern void BlGetVersion86(ref int major, ref int minor, ref int fix);

		[DllImport(DLLx64, EntryPoint = "BlGetVersion",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern void BlGetVersion64(ref int major, ref int minor, ref int fix);

		[DllImport(DLLNoA, EntryPoint = "BlGetVersion",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern void BlGetVersionNA(ref int major, ref int minor, ref int fix);

		[DllImport(DLLx86, EntryPoint = "BlInit",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlInit86();

		[DllImport(DLLx64, EntryPoint = "BlInit",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlInit64();

		[DllImport(DLLNoA, EntryPoint = "BlInit",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlInitNA();

		/// <summary>
		/// The device count is written back through count. The return value is only a status code.
		/// </summary>
		[DllImport(DLLx86, EntryPoint = "BlEnumerate",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlEnumerate86(int vid,int pid, ref int count);

		[DllImport(DLLx64, EntryPoint = "BlEnumerate",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlEnumerate64(int vid, int pid, ref int count);

		[DllImport(DLLNoA, EntryPoint = "BlEnumerate",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlEnumerateNA(int vid, int pid, ref int count);

		[DllImport(DLLx86, EntryPoint = "BlCleanup",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlCleanup86();

		[DllImport(DLLx64, EntryPoint = "BlCleanup",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlCleanup64();

		[DllImport(DLLNoA, EntryPoint = "BlCleanup",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlCleanupNA();

		[DllImport(DLLx86, EntryPoint = "BlSetLogLevel",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlSetLogLevel86(int level);

		[DllImport(DLLx64, EntryPoint = "BlSetLogLevel",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlSetLogLevel64(int level);

		[DllImport(DLLNoA, EntryPoint = "BlSetLogLevel",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlSetLogLevelNA(int level);

		/// <summary>
		/// On success the native side writes the new handle into handle.
		/// </summary>
		[DllImport(DLLx86, EntryPoint = "BlOpen",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlOpen86(int enumId, ref int handle);

		[DllImport(DLLx64, EntryPoint = "BlOpen",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlOpen64(int enumId, ref int handle);

		[DllImport(DLLNoA, EntryPoint = "BlOpen",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlOpenNA(int enumId, ref int handle);

		[DllImport(DLLx86, EntryPoint = "BlClose",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlClose86(int handle);

		[DllImport(DLLx64, EntryPoint = "BlClose",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlClose64(int handle);

		[DllImport(DLLNoA, EntryPoint = "BlClose",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlCloseNA(int handle);

		/// <summary>
		/// The register value comes back through result. The return value is a status code.
		/// </summary>
		[DllImport(DLLx86, EntryPoint = "BlReadRegister",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlReadRegister86(int handle, uint reg, ref uint result);

		[DllImport(DLLx64, EntryPoint = "BlReadRegister",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlReadRegister64(int handle, uint reg, ref uint result);

		[DllImport(DLLNoA, EntryPoint = "BlReadRegister",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlReadRegisterNA(int handle, uint reg, ref uint result);

		[DllImport(DLLx86, EntryPoint = "BlWriteRegister",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlWriteRegister86(int handle, uint reg, uint value);

		[DllImport(DLLx64, EntryPoint = "BlWriteRegister",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlWriteRegister64(int handle, uint reg, uint value);

		[DllImport(DLLNoA, EntryPoint = "BlWriteRegister",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlWriteRegisterNA(int handle, uint reg, uint value);

		/// <summary>
		/// A byte[] is blittable, so the runtime pins it and passes a pointer. Bytes the native
		/// side writes land directly in the caller's array.
		/// </summary>
		[DllImport(DLLx86, EntryPoint = "BlReadBlock",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlReadBlock86(int handle, uint addr, byte[] buffer, int size, int flags);

		[DllImport(DLLx64, EntryPoint = "BlReadBlock",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlReadBlock64(int handle, uint addr, byte[] buffer, int size, int flags);

		[DllImport(DLLNoA, EntryPoint = "BlReadBlock",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlReadBlockNA(int handle, uint addr, byte[] buffer, int size, int flags);

		[DllImport(DLLx86, EntryPoint = "BlWriteBlock",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlWriteBlock86(int handle, uint addr, byte[] buffer, int size, int flags);

		[DllImport(DLLx64, EntryPoint = "BlWriteBlock",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlWriteBlock64(int handle, uint addr, byte[] buffer, int size, int flags);

		[DllImport(DLLNoA, EntryPoint = "BlWriteBlock",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlWriteBlockNA(int handle, uint addr, byte[] buffer, int size, int flags);

		[DllImport(DLLx86, EntryPoint = "BlResetFpga",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlResetFpga86(int handle);

		[DllImport(DLLx64, EntryPoint = "BlResetFpga",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlResetFpga64(int handle);

		[DllImport(DLLNoA, EntryPoint = "BlResetFpga",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlResetFpgaNA(int handle);

		/// <summary>
		/// The file name is marshalled as an ANSI string. Characters outside the current code page
		/// are not preserved.
		/// </summary>
		[DllImport(DLLx86, EntryPoint = "BlProgramFpgaFromBin",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlProgramFpgaFromBin86(int handle, string fileName);

		[DllImport(DLLx64, EntryPoint = "BlProgramFpgaFromBin",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlProgramFpgaFromBin64(int handle, string fileName);

		[DllImport(DLLNoA, EntryPoint = "BlProgramFpgaFromBin",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlProgramFpgaFromBinNA(int handle, string fileName);

		/// <summary>
		/// compressed is an int on the native side. The wrapper maps a bool to 1 or 0.
		/// </summary>
		[DllImport(DLLx86, EntryPoint = "BlProgramFpgaFromMemory",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlProgramFpgaFromMemory86(int handle, byte[] buffer, int size, int compressed);

		[DllImport(DLLx64, EntryPoint = "BlProgramFpgaFromMemory",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlProgramFpgaFromMemory64(int handle, byte[] buffer, int size, int compressed);

		[DllImport(DLLNoA, EntryPoint = "BlProgramFpgaFromMemory",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlProgramFpgaFromMemoryNA(int handle, byte[] buffer, int size, int compressed);

		[DllImport(DLLx86, EntryPoint = "BlSetTimeout",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlSetTimeout86(int handle, int timeout);

		[DllImport(DLLx64, EntryPoint = "BlSetTimeout",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlSetTimeout64(int handle, int timeout);

		[DllImport(DLLNoA, EntryPoint = "BlSetTimeout",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlSetTimeoutNA(int handle, int timeout);

		/// <summary>
		/// An input value is passed through a StringBuilder rather than a string, the same shape as
		/// the getters below.
		/// </summary>
		[DllImport(DLLx86, EntryPoint = "BlSetUserId",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlSetUserId86(int handle, StringBuilder userId);

		[DllImport(DLLx64, EntryPoint = "BlSetUserId",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlSetUserId64(int handle, StringBuilder userId);

		[DllImport(DLLNoA, EntryPoint = "BlSetUserId",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlSetUserIdNA(int handle, StringBuilder userId);

		[DllImport(DLLx86, EntryPoint = "BlGetUserId",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlGetUserId86(int handle, StringBuilder buffer);

		[DllImport(DLLx64, EntryPoint = "BlGetUserId",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlGetUserId64(int handle, StringBuilder buffer);

		[DllImport(DLLNoA, EntryPoint = "BlGetUserId",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlGetUserIdNA(int handle, StringBuilder buffer);

		[DllImport(DLLx86, EntryPoint = "BlGetSerialNumber",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlGetSerialNumber86(int handle, StringBuilder buffer);

		[DllImport(DLLx64, EntryPoint = "BlGetSerialNumber",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlGetSerialNumber64(int handle, StringBuilder buffer);

		[DllImport(DLLNoA, EntryPoint = "BlGetSerialNumber",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlGetSerialNumberNA(int handle, StringBuilder buffer);

		/// <summary>
		/// Unlike BlGetVersion, this version query returns a status code, so its wrapper can raise
		/// an error.
		/// </summary>
		[DllImport(DLLx86, EntryPoint = "BlGetFirmwareVersion",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlGetFirmwareVersion86(int handle, ref int major, ref int minor, ref int fix);

		[DllImport(DLLx64, EntryPoint = "BlGetFirmwareVersion",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlGetFirmwareVersion64(int handle, ref int major, ref int minor, ref int fix);

		[DllImport(DLLNoA, EntryPoint = "BlGetFirmwareVersion",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlGetFirmwareVersionNA(int handle, ref int major, ref int minor, ref int fix);

		[DllImport(DLLx86, EntryPoint = "BlGetDerivateInfo",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlGetDerivateInfo86(int handle, StringBuilder buffer);

		[DllImport(DLLx64, EntryPoint = "BlGetDerivateInfo",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlGetDerivateInfo64(int handle, StringBuilder buffer);

		[DllImport(DLLNoA, EntryPoint = "BlGetDerivateInfo",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlGetDerivateInfoNA(int handle, StringBuilder buffer);

		[DllImport(DLLx86, EntryPoint = "BlGetDerivateId",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlGetDerivateId86(int handle, ref uint id);

		[DllImport(DLLx64, EntryPoint = "BlGetDerivateId",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlGetDerivateId64(int handle, ref uint id);

		[DllImport(DLLNoA, EntryPoint = "BlGetDerivateId",
		           CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int BlGetDerivateIdNA(int handle, ref uint id);

		#endregion

		#region Platform Detection

		/// <summary>
		/// IntPtr.Size reflects the bitness of the running process, not of the OS. A 32-bit process
		/// on 64-bit Windows gets false and uses the x86 library.
		/// </summary>
		static bool Is64 {
			get { return IntPtr.Size == 8; }
		}

		/// <summary>
		/// True for every PlatformID other than Win32NT. On such platforms the unsuffixed library
		/// is used, and Is64 is never consulted.
		/// </summary>
		static bool IsNoArch {
			get {
				return System.Environment.OSVersion.Platform != PlatformID.Win32NT;
			}
		}
		#endregion

		#region Helper

		static string PtrToStringUtf8(IntPtr ptr)
		{
			if (ptr == IntPtr.Zero) return "";
			int len = 0;
			while (Marshal.ReadByte(ptr, len) != 0) len++;
			if (len == 0) return "";
			byte[] buf = new byte[len];
			Marshal.Copy(ptr, buf, 0, len);
			return Encoding.UTF8.GetString(buf);
		}

		/// <summary>
		/// Returns normally only for BL_SUCCESS. For any other code it asks the native library for
		/// the message and throws, so no wrapper returns a value after a failed call.
		/// </summary>
		static void CheckError(int errorCode)
		{
			if (errorCode!=BL_SUCCESS)
			{
				// The native side writes the message into this buffer. Capacity is
				// BL_IF_BUFFER_SIZE characters.
				StringBuilder text = new StringBuilder(BL_IF_BUFFER_SIZE);
				// Same dispatch order as every wrapper: platform first, then bitness. This makes
				// the error text come from the same library variant that produced the code.
				if (IsNoArch)
					BlGetLastErrorTextNA(errorCode, text);
				else if (Is64)
					BlGetLastErrorText64(errorCode, text);
				else
					BlGetLastErrorText86(errorCode, text);
				// Only the message text is carried. The numeric error code is not stored in the
				// exception.
				throw new IOException(text.ToString());
			}
		}
		#endregion

		#region C# Wrapper

		/// <summary>
		/// Fills the three ref values directly from the native call. No error check is possible
		/// because the binding returns nothing.
		/// </summary>
		internal static void BlGetVersion(ref int major, ref int minor, ref int fix)
		{
			// IsNoArch is tested before Is64, so on a non-Windows platform a 64-bit process still
			// takes the NA branch.
			if(IsNoArch)
				BlGetVersionNA(ref major, ref minor, ref fix);
			else if (Is64)
				BlGetVersion64(ref major, ref minor, ref fix);
			else
				BlGetVersion86(ref major, ref minor, ref fix);
		}

		/// <summary>
		/// A nonzero status from the native init surfaces as an IOException rather than a return
		/// value.
		/// </summary>
		internal static void BlInit()
		{
			if(IsNoArch)
				CheckError(BlInitNA());
			else if (Is64)
				CheckError(BlInit64());
			else
				CheckError(BlInit86());
		}

		/// <summary>
		/// Returns the number of matching devices reported by the native side for the given vid and
		/// pid.
		/// </summary>
		internal static int BlEnumerate(int vid, int pid)
		{
			// Starts at 0. If the native call fails, CheckError throws, so this value is never
			// returned on failure.
			int count = 0;
			if(IsNoArch)
				CheckError(BlEnumerateNA(vid, pid, ref count));
			else if (Is64)
				CheckError(BlEnumerate64(vid, pid, ref count));
			else
				CheckError(BlEnumerate86(vid, pid, ref count));
			// For example, if the native call reports status 0 and writes 2 into count, the caller
			// gets 2.
			return count;
		}

		/// <summary>
		/// Any nonzero status from the native cleanup is raised as an IOException.
		/// </summary>
		internal static void BlCleanup()
		{
			if(IsNoArch)
				CheckError(BlCleanupNA());
			else if (Is64)
				CheckError(BlCleanup64());
			else
				CheckError(BlCleanup86());
		}

		/// <summary>
		/// The level is passed through unchanged. Its range is whatever the native side accepts,
		/// and a rejected level raises an IOException.
		/// </summary>
		internal static void BlSetLogLevel(int level)
		{
			if(IsNoArch)
				CheckError(BlSetLogLevelNA(level));
			else if (Is64)
				CheckError(BlSetLogLevel64(level));
			else
				CheckError(BlSetLogLevel86(level));
		}

		/// <summary>
		/// Opens the device at index enumId and returns the native handle that the other per-device
		/// wrappers take.
		/// </summary>
		internal static int BlOpen(int enumId)
		{
			// Returned only after a successful call. A failure throws before this zero could reach
			// the caller.
			int handle = 0;
			if(IsNoArch)
				CheckError(BlOpenNA(enumId, ref handle));
			else if (Is64)
				CheckError(BlOpen64(enumId, ref handle));
			else
				CheckError(BlOpen86(enumId, ref handle));
			return handle;
		}

		/// <summary>
		/// A nonzero status, for example from an unknown handle, is raised as an IOException.
		/// </summary>
		internal static void BlClose(int handle)
		{
			if(IsNoArch)
				CheckError(BlCloseNA(handle));
			else if (Is64)
				CheckError(BlClose64(handle));
			else
				CheckError(BlClose86(handle));
		}

		/// <summary>
		/// Reads one 32-bit register through the native call. The value written into result is
		/// returned only when the status is BL_SUCCESS.
		/// </summary>
		internal static uint BlReadRegister(int handle, uint reg)
		{
			uint result = 0;
			if(IsNoArch)
				CheckError(BlReadRegisterNA(handle, reg, ref result));
			else if (Is64)
				CheckError(BlReadRegister64(handle, reg, ref result));
			else
				CheckError(BlReadRegister86(handle, reg, ref result));
			return result;
		}

		/// <summary>
		/// Writes value to register reg. Success is signalled only by the absence of an exception.
		/// </summary>
		internal static void BlWriteRegister(int handle, uint reg, uint value)
		{
			if(IsNoArch)
				CheckError(BlWriteRegisterNA(handle, reg, value));
			else if (Is64)
				CheckError(BlWriteRegister64(handle, reg, value));
			else
				CheckError(BlWriteRegister86(handle, reg, value));
		}

		/// <summary>
		/// The transfer length is always buffer.Length. To read 256 bytes, pass a 256-byte array. A
		/// null buffer throws NullReferenceException when buffer.Length is evaluated, before any
		/// native call.
		/// </summary>
		internal static void BlReadBlock(int handle, uint addr, byte[] buffer, int flags)
		{
			if(IsNoArch)
				CheckError(BlReadBlockNA(handle, addr, buffer, buffer.Length, flags));
			else if (Is64)
				CheckError(BlReadBlock64(handle, addr, buffer, buffer.Length, flags));
			else
				CheckError(BlReadBlock86(handle, addr, buffer, buffer.Length, flags));
		}

		/// <summary>
		/// Sends the whole array, with size taken from buffer.Length. The caller must size the
		/// array to exactly the amount to send.
		/// </summary>
		internal static void BlWriteBlock(int handle, uint addr, byte[] buffer, int flags)
		{
			if(IsNoArch)
				CheckError(BlWriteBlockNA(handle, addr, buffer, buffer.Length, flags));
			else if (Is64)
				CheckError(BlWriteBlock64(handle, addr, buffer, buffer.Length, flags));
			else
				CheckError(BlWriteBlock86(handle, addr, buffer, buffer.Length, flags));
		}

		/// <summary>
		/// Single native call checked through CheckError. Only the handle is sent.
		/// </summary>
		internal static void BlResetFpga(int handle)
		{
			if(IsNoArch)
				CheckError(BlResetFpgaNA(handle));
			else if (Is64)
				CheckError(BlResetFpga64(handle));
			else
				CheckError(BlResetFpga86(handle));
		}

		/// <summary>
		/// The native side reads the file itself. A missing or unreadable file can only surface as
		/// the library's status code, reported through IOException.
		/// </summary>
		internal static void BlProgramFpgaFromBin(int handle, string fileName)
		{
			if(IsNoArch)
				CheckError(BlProgramFpgaFromBinNA(handle, fileName));
			else if (Is64)
				CheckError(BlProgramFpgaFromBin64(handle, fileName));
			else
				CheckError(BlProgramFpgaFromBin86(handle, fileName));
		}

		/// <summary>
		/// Passes the whole array, sized by buffer.Length, and converts compressed to 1 for true or
		/// 0 for false.
		/// </summary>
		internal static void BlProgramFpgaFromMemory(int handle, byte[] buffer, bool compressed)
		{
			if(IsNoArch)
				CheckError(BlProgramFpgaFromMemoryNA(handle, buffer, buffer.Length, compressed ? 1 : 0));
			else if (Is64)
				CheckError(BlProgramFpgaFromMemory64(handle, buffer, buffer.Length, compressed ? 1 : 0));
			else
				CheckError(BlProgramFpgaFromMemory86(handle, buffer, buffer.Length, compressed ? 1 : 0));
		}

		/// <summary>
		/// The timeout value is passed through untouched. The wrapper performs no range check.
		/// </summary>
		internal static void BlSetTimeout(int handle, int timeout)
		{
			if(IsNoArch)
				CheckError(BlSetTimeoutNA(handle, timeout));
			else if (Is64)
				CheckError(BlSetTimeout64(handle, timeout));
			else
				CheckError(BlSetTimeout86(handle, timeout));
		}

		/// <summary>
		/// Copies userId into a StringBuilder so it can be handed to the StringBuilder-typed
		/// binding.
		/// </summary>
		internal static void BlSetUserId(int handle, string userId)
		{
			// Capacity is a starting size only. Append grows the builder if userId is longer than
			// BL_IF_BUFFER_SIZE characters.
			StringBuilder buffer = new StringBuilder(BL_IF_BUFFER_SIZE);
			// Appending a null string adds nothing, so a null userId is sent as an empty string.
			buffer.Append(userId);
			if(IsNoArch)
				CheckError(BlSetUserIdNA(handle, buffer));
			else if (Is64)
				CheckError(BlSetUserId64(handle, buffer));
			else
				CheckError(BlSetUserId86(handle, buffer));
		}

		/// <summary>
		/// Lets the native side fill a BL_IF_BUFFER_SIZE-character buffer and returns its contents.
		/// </summary>
		internal static string BlGetUserId(int handle)
		{
			StringBuilder buffer = new StringBuilder(BL_IF_BUFFER_SIZE);
			if(IsNoArch)
				CheckError(BlGetUserIdNA(handle, buffer));
			else if (Is64)
				CheckError(BlGetUserId64(handle, buffer));
			else
				CheckError(BlGetUserId86(handle, buffer));
			// Reached only after CheckError succeeds. The string ends at the terminator the native
			// side wrote.
			return buffer.ToString();
		}

		/// <summary>
		/// Same buffer pattern as BlGetUserId: a fixed-capacity builder is filled natively and
		/// returned as a string after a successful status check.
		/// </summary>
		internal static string BlGetSerialNumber(int handle)
		{
			StringBuilder buffer = new StringBuilder(BL_IF_BUFFER_SIZE);
			if(IsNoArch)
				CheckError(BlGetSerialNumberNA(handle, buffer));
			else if (Is64)
				CheckError(BlGetSerialNumber64(handle, buffer));
			else
				CheckError(BlGetSerialNumber86(handle, buffer));
			return buffer.ToString();
		}

		/// <summary>
		/// Fills major, minor and fix from the device behind handle. Unlike BlGetVersion, a failed
		/// query throws instead of returning silently.
		/// </summary>
		internal static void BlGetFirmwareVersion(int handle, ref int major, ref int minor, ref int fix)
		{
			if(IsNoArch)
				CheckError(BlGetFirmwareVersionNA(handle, ref major, ref minor, ref fix));
			else if (Is64)
				CheckError(BlGetFirmwareVersion64(handle, ref major, ref minor, ref fix));
			else
				CheckError(BlGetFirmwareVersion86(handle, ref major, ref minor, ref fix));
		}

		/// <summary>
		/// Fills a BL_IF_BUFFER_SIZE-character builder through the native call and returns it as a
		/// string after CheckError passes.
		/// </summary>
		internal static string BlGetDerivateInfo(int handle)
		{
			StringBuilder buffer = new StringBuilder(BL_IF_BUFFER_SIZE);
			if(IsNoArch)
				CheckError(BlGetDerivateInfoNA(handle, buffer));
			else if (Is64)
				CheckError(BlGetDerivateInfo64(handle, buffer));
			else
				CheckError(BlGetDerivateInfo86(handle, buffer));
			return buffer.ToString();
		}

		/// <summary>
		/// Returns the numeric id the native call writes into id.
		/// </summary>
		internal static uint BlGetDerivateId(int handle)
		{
			// Initialised to 0 so it can be passed by ref. A failure throws before this value is
			// returned.
			uint id = 0;
			if(IsNoArch)
				CheckError(BlGetDerivateIdNA(handle, ref id));
			else if (Is64)
				CheckError(BlGetDerivateId64(handle, ref id));
			else
				CheckError(BlGetDerivateId86(handle, ref id));
			// For example, a successful native call that writes 7 into id makes this wrapper
			// return 7.
			return id;
		}

		#endregion
	}
}
