/*
 * Wraps an open device handle and forwards register, block, FPGA, timeout and close operations to
 * SystemConnector with that handle. The constructor also hands the handle to the shared
 * DeviceInfo, and Dispose calls Close, so a using block releases the device.
 */
using System;

namespace BeastLink {
  public sealed class Device : IDisposable {
    private readonly int _handle;

    internal Device(DeviceInfo info, int handle) {
      // Storing the handle in the DeviceInfo lets its property getters query this device; until
      // then they return fallback values.
      info._handle = handle;
      DeviceInfo = info;
      _handle = handle;
    }

    public DeviceInfo DeviceInfo { get; private set; }

    /// <summary>
    /// Exposes the connector's flag value so callers can pass it as the flags argument of the block
    /// methods.
    /// </summary>
    public static readonly int FlagConstAddr = SystemConnector.BL_FLAG_CONST_ADDR;

    public void Close() {
      SystemConnector.BlClose(_handle);
    }


    public uint ReadRegister(uint reg) {
      return SystemConnector.BlReadRegister(_handle, reg);
    }

    public void WriteRegister(uint reg, uint value) {
      SystemConnector.BlWriteRegister(_handle, reg, value);
    }

    public void ReadBlock(uint addr, byte[] buffer, int flags = 0) {
      SystemConnector.BlReadBlock(_handle, addr, buffer, flags);
    }

    /// <summary>
    /// Allocates a buffer of the requested length and fills it through the array overload; a
    /// negative length makes the allocation throw.
    /// </summary>
    public byte[] ReadBlock(uint addr, int bytes, int flags = 0) {
      byte[] buffer = new byte[bytes];
      ReadBlock(addr, buffer, flags);
      return buffer;
    }

    public void WriteBlock(uint addr, byte[] buffer, int flags = 0) {
      SystemConnector.BlWriteBlock(_handle, addr, buffer, flags);
    }

    public void ResetFpga() {
      SystemConnector.BlResetFpga(_handle);
    }

    public void ProgramFpgaFromBin(string fileName) {
      SystemConnector.BlProgramFpgaFromBin(_handle, fileName);
    }

    public void ProgramFpgaFromMemory(byte[] buffer, bool compressed) {
      SystemConnector.BlProgramFpgaFromMemory(_handle, buffer, compressed);
    }

    public void SetTimeout(int timeout) {
      SystemConnector.BlSetTimeout(_handle, timeout);
    }

    public void Dispose() {
      Close();
    }
  }
}
