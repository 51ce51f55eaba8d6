/*
 * Holds a device's vendor and product ids and reads further details from the device once a handle
 * has been stored in _handle. Until then, or when the native call throws IOException, the getters
 * return fallbacks: empty strings, version 0.0.0, or 0xFFFFFFFF for the derivate id. Only the
 * UserId setter throws instead.
 */
using System;
using System.IO;

namespace BeastLink {
  public sealed class DeviceInfo {
    /// <summary>
    /// Stays at the invalid marker until a Device is constructed with this instance, which writes
    /// the opened handle here.
    /// </summary>
    internal int _handle = SystemConnector.BL_INVALID_DEVICE;

    internal DeviceInfo(
        int vid,
        int pid) {
      Vid = vid;
      Pid = pid;
    }

    public int Vid { get; private set; }

    public int Pid { get; private set; }

    public string UserId {
      get {
        if (_handle == SystemConnector.BL_INVALID_DEVICE) {
          return "";
        }
        try {
          return SystemConnector.BlGetUserId(_handle);
        } catch (IOException) {
          return "";
        }
      }
      // Without an open handle, writing throws IOException; errors raised by the native setter are
      // passed on to the caller.
      set {
        if (_handle == SystemConnector.BL_INVALID_DEVICE) {
          throw new IOException("Device not opened.");
        }
        SystemConnector.BlSetUserId(_handle, value);
      }
    }

    public string SerialNumber {
      get {
        if (_handle == SystemConnector.BL_INVALID_DEVICE) {
          return "";
        }
        try {
          return SystemConnector.BlGetSerialNumber(_handle);
        } catch (IOException) {
          return "";
        }
      }
    }

    public Version FirmwareVersion {
      get {
        if (_handle == SystemConnector.BL_INVALID_DEVICE) {
          return new Version(0, 0, 0);
        }
        try {
          // The ref arguments must be assigned before the call, so they start at zero.
          int major = 0;
          int minor = 0;
          int fix = 0;
          SystemConnector.BlGetFirmwareVersion(_handle, ref major, ref minor, ref fix);
          return new Version(major, minor, fix);
        } catch (IOException) {
          return new Version(0, 0, 0);
        }
      }
    }

    public string DerivateInfo {
      get {
        if (_handle == SystemConnector.BL_INVALID_DEVICE) {
          return "";
        }
        try {
          return SystemConnector.BlGetDerivateInfo(_handle);
        } catch (IOException) {
          return "";
        }
      }
    }

    public uint DerivateId {
      get {
        if (_handle == SystemConnector.BL_INVALID_DEVICE) {
          // 0xFFFFFFFF is returned both when no handle is stored and when the query fails, so
          // callers cannot tell these cases apart.
          return 0xFFFFFFFF;
        }
        try {
          return SystemConnector.BlGetDerivateId(_handle);
        } catch (IOException) {
          return 0xFFFFFFFF;
        }
      }
    }
  }
}
