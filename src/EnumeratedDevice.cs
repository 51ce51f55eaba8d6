using System.IO;

namespace BeastLink {
  public sealed class EnumeratedDevice {
    private readonly int _eid;
    private readonly int _erid;

    /// <summary>
    /// The index is only meaningful within the enumeration round it came from.
    /// </summary>
    internal EnumeratedDevice(
        DeviceInfo info,
        int eid,
        int erid) {
      DeviceInfo = info;
      _eid = eid;
      _erid = erid;
    }

    public DeviceInfo DeviceInfo { get; private set; }

    public Device Open() {
      // Any later Enumerate call invalidates all earlier results, since indices may refer to
      // different boards.
      if (LibraryInterface._enumRound != _erid) {
        throw new IOException("Invalid enumeration round");
      }
      return new Device(DeviceInfo, SystemConnector.BlOpen(_eid));
    }
  }
}
