using System;
using System.IO;
using BeastLink;

// Starts the library, opens every board with the given VID and PID, shows its details, writes and
// reads back a register and a block, programs the FPGA when an image file is named, and closes it.
// Usage: dotnet run --project example -- VID PID [image.bin]   (VID and PID in hex, e.g. 0x1234)
if (args.Length < 2) {
  Console.Error.WriteLine("usage: Example VID PID [image.bin]");
  return 2;
}
try {
  LibraryInterface.Init();
  Console.WriteLine($"library version {LibraryInterface.Version}");
  int vid = Convert.ToInt32(args[0], 16);
  int pid = Convert.ToInt32(args[1], 16);
  var found = LibraryInterface.Enumerate(vid, pid);
  if (found.Count == 0) {
    Console.WriteLine($"no board with VID 0x{vid:X4} and PID 0x{pid:X4}");
  }
  foreach (EnumeratedDevice entry in found) {
    using (Device device = entry.Open()) {
      DeviceInfo info = device.DeviceInfo;
      Console.WriteLine($"board {info.SerialNumber}: firmware {info.FirmwareVersion}, "
          + $"derivate 0x{info.DerivateId:X} ({info.DerivateInfo}), user id '{info.UserId}'");
      device.WriteRegister(0, 0x12345678);
      Console.WriteLine($"  register 0 reads back 0x{device.ReadRegister(0):X8}");
      device.WriteBlock(0x100, new byte[] { 1, 2, 3, 4 });
      Console.WriteLine($"  block at 0x100 reads back {BitConverter.ToString(device.ReadBlock(0x100, 4))}");
      if (args.Length > 2) {
        device.ProgramFpgaFromBin(args[2]);
        Console.WriteLine($"  FPGA programmed from {args[2]}");
      }
    }
  }
  return 0;
} catch (IOException e) {
  Console.Error.WriteLine(e.Message);
  return 1;
} finally {
  LibraryInterface.Cleanup();
}
