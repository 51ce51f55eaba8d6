/*
 * Represents one device found by an enumeration pass, keeping its index and the pass number so it
 * can be opened later.
 */
using System.IO;

namespace BeastLink {
  public sealed class EnumeratedDevice {
    private readonly int _enumId;
    private readonly int _enumRound;

    internal EnumeratedDevice(
        DeviceInfo info,
        int enumId,
        int enumRound) {
      DeviceInfo = info;
      _enumId = enumId;
      _enumRound = enumRound;
    }

    public DeviceInfo DeviceInfo { get; private set; }

    public Device Open() {
      // Opening is refused after any later Enumerate call, since the stored index belongs to an
      // older pass.
      if (LibraryInterface._enumRound != _enumRound) {
        throw new IOException("Invalid enumeration round");
      }
      return new Device(DeviceInfo, SystemConnector.BlOpen(_enumId));
    }
  }
}
