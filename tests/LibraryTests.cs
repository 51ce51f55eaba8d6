/*
 * Runs the library's public classes end to end, one behaviour per test. Each test is bracketed by
 * Init in the constructor and Cleanup in Dispose, so boards a test leaves open are closed before
 * the next test starts. Tests enumerate boards by VID and PID, open entries into Device objects,
 * and check register, block, FPGA and DeviceInfo behaviour. Every failure is expected as an
 * IOException, often carrying the native message text. AssertFallbacks holds the values a
 * DeviceInfo shows while its board is not open.
 */
using System;
using System.IO;
using Xunit;

// The stand-in's boards and library state are process-wide, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BeastLink.Tests {
  /// <summary>
  /// One test for each thing the library does, through its public classes against stubs/beastlink.c.
  /// Each test starts the library; Cleanup afterwards closes whatever it left open.
  /// </summary>
  public sealed class LibraryTests : IDisposable {
    /// <summary>
    /// With this VID, PID 0x0001 enumerates two boards, 0x0002 one and 0x0003 none, as
    /// EnumerateGivesOneEntryPerMatchingBoard checks.
    /// </summary>
    const int Vid = 0x1234;
    const int Pid = 0x0001;

    public LibraryTests() {
      LibraryInterface.Init();
    }

    public void Dispose() {
      LibraryInterface.Cleanup();
    }

    /// <summary>
    /// Enumerates afresh each call, which starts a new round, so entries from earlier Enumerate
    /// calls can no longer be opened.
    /// </summary>
    static Device OpenFirst() {
      return LibraryInterface.Enumerate(Vid, Pid)[0].Open();
    }

    /// <summary>
    /// Fallbacks are empty strings, firmware 0.0.0 and a DerivateId with all bits set.
    /// </summary>
    static void AssertFallbacks(DeviceInfo info) {
      Assert.Equal("", info.SerialNumber);
      Assert.Equal("0.0.0", info.FirmwareVersion.ToString());
      Assert.Equal("", info.DerivateInfo);
      Assert.Equal(0xFFFFFFFFu, info.DerivateId);
      Assert.Equal("", info.UserId);
    }

    [Fact]
    public void VersionIsTheNativeLibrarysVersion() {
      Assert.Equal("1.0.3", LibraryInterface.Version.ToString());
    }

    [Fact]
    public void CleanupClosesWhatIsOpenAndSwallowsItsOwnFailure() {
      // Switching the log level on and off only has to succeed without throwing.
      LibraryInterface.SetLogLevel(1);
      LibraryInterface.SetLogLevel(0);
      Device device = OpenFirst();
      // Cleanup closes the still-open device; after it, Enumerate fails because the library is no
      // longer started.
      LibraryInterface.Cleanup();
      Assert.Throws<IOException>(() => LibraryInterface.Enumerate(Vid, Pid));
      // A second Cleanup on a stopped library must not throw.
      LibraryInterface.Cleanup();
      LibraryInterface.Init();
      // The old Device stays closed even after Init again, while a freshly opened board works.
      Assert.Throws<IOException>(() => device.ReadRegister(0));
      OpenFirst().Close();
    }

    [Fact]
    public void EnumerateGivesOneEntryPerMatchingBoard() {
      var found = LibraryInterface.Enumerate(Vid, Pid);
      Assert.Equal(2, found.Count);
      // Each entry carries its own DeviceInfo object.
      Assert.NotSame(found[0].DeviceInfo, found[1].DeviceInfo);
      Assert.All(found, entry => Assert.Equal((Vid, Pid), (entry.DeviceInfo.Vid, entry.DeviceInfo.Pid)));
      Assert.Single(LibraryInterface.Enumerate(Vid, 0x0002));
      Assert.Empty(LibraryInterface.Enumerate(Vid, 0x0003));
    }

    [Fact]
    public void OpenBindsTheEntrysInfoOnceAndOnlyInItsRound() {
      var found = LibraryInterface.Enumerate(Vid, Pid);
      using (Device device = found[1].Open()) {
        Assert.Same(found[1].DeviceInfo, device.DeviceInfo);
        Assert.Equal("BL0001-B42", device.DeviceInfo.SerialNumber);
        // An entry that is already open cannot be opened a second time.
        Assert.Throws<IOException>(() => found[1].Open());
      }
      // This Enumerate starts a new round, so found[0] from the earlier round is refused with this
      // exact message.
      LibraryInterface.Enumerate(Vid, Pid);
      Assert.Equal("Invalid enumeration round", Assert.Throws<IOException>(() => found[0].Open()).Message);
    }

    [Fact]
    public void DetailsComeFromTheOpenedBoardAndFallBackBeforeOpening() {
      var entry = LibraryInterface.Enumerate(Vid, 0x0002)[0];
      // Before Open the entry only reports fallbacks; the real details appear once the board is
      // opened.
      AssertFallbacks(entry.DeviceInfo);
      DeviceInfo info = entry.Open().DeviceInfo;
      Assert.Equal("BL0002-C05", info.SerialNumber);
      Assert.Equal("1.4.2", info.FirmwareVersion.ToString());
      Assert.StartsWith("Stand-in board C", info.DerivateInfo);
      Assert.Equal(0x20u, info.DerivateId);
    }

    [Fact]
    public void UserIdIsKeptByTheBoardOverCloseAndReopen() {
      var entry = LibraryInterface.Enumerate(Vid, Pid)[0];
      Assert.Equal("", entry.DeviceInfo.UserId);
      // Writing UserId needs an open board.
      var error = Assert.Throws<IOException>(() => entry.DeviceInfo.UserId = "bench 7");
      Assert.Equal("Device not opened.", error.Message);
      using (Device device = entry.Open()) {
        // The value is stored on the board, so the next Open of the same entry reads it back.
        device.DeviceInfo.UserId = "bench 7";
      }
      using (Device device = entry.Open()) {
        Assert.Equal("bench 7", device.DeviceInfo.UserId);
      }
    }

    [Fact]
    public void RegistersReadBackAndAFailureCarriesTheNativeText() {
      using (Device device = OpenFirst()) {
        // Register 255 is the last valid one; 256 fails for both write and read.
        device.WriteRegister(255, 0xCAFEF00D);
        Assert.Equal(0xCAFEF00Du, device.ReadRegister(255));
        var error = Assert.Throws<IOException>(() => device.WriteRegister(256, 1));
        Assert.Equal("BlWriteRegister: register 256 past the last register 255", error.Message);
        Assert.Throws<IOException>(() => device.ReadRegister(256));
      }
    }

    [Fact]
    public void BlocksReadBackAndConstAddrHoldsTheAddress() {
      using (Device device = OpenFirst()) {
        device.WriteBlock(0x100, new byte[] { 1, 2, 3, 4 });
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, device.ReadBlock(0x100, 4));
        // With FlagConstAddr all three bytes go to 0x200, leaving 9 there; the constant-address
        // read returns 9 three times, and a normal two-byte read gives 9 then the untouched 0 at
        // 0x201.
        device.WriteBlock(0x200, new byte[] { 7, 8, 9 }, Device.FlagConstAddr);
        var buffer = new byte[3];
        device.ReadBlock(0x200, buffer, Device.FlagConstAddr);
        Assert.Equal(new byte[] { 9, 9, 9 }, buffer);
        Assert.Equal(new byte[] { 9, 0 }, device.ReadBlock(0x200, 2));
        Assert.Throws<IOException>(() => device.ReadBlock(0xFFFF, 2));
      }
    }

    [Fact]
    public void EachWayOfProgrammingLeavesTheDesignReset() {
      string image = Path.GetTempFileName();
      string missing = image + ".missing";
      File.WriteAllBytes(image, new byte[] { 0xAA, 0x55 });
      try {
        using (Device device = OpenFirst()) {
          // All three ways of programming (reset, bin file, memory image) are checked alike:
          // nonzero values written first must read back as zero afterwards.
          foreach (Action program in new Action[] {
              device.ResetFpga,
              () => device.ProgramFpgaFromBin(image),
              () => device.ProgramFpgaFromMemory(new byte[] { 0xAA }, true) }) {
            device.WriteRegister(1, 5);
            device.WriteBlock(0x300, new byte[] { 5 });
            program();
            Assert.Equal(0u, device.ReadRegister(1));
            Assert.Equal(new byte[] { 0 }, device.ReadBlock(0x300, 1));
          }
          // A missing file's path appears in the error text, and an empty memory image is refused.
          Assert.Contains(missing, Assert.Throws<IOException>(() => device.ProgramFpgaFromBin(missing)).Message);
          Assert.Throws<IOException>(() => device.ProgramFpgaFromMemory(new byte[0], false));
        }
      } finally {
        File.Delete(image);
      }
    }

    [Fact]
    public void SetTimeoutTakesAnOpenDevice() {
      using (Device device = OpenFirst()) {
        device.SetTimeout(500);
      }
    }

    [Fact]
    public void AClosedDeviceFailsAndItsInfoFallsBack() {
      Device device;
      using (device = OpenFirst()) {
        Assert.Equal("BL0001-A17", device.DeviceInfo.SerialNumber);
      }
      // Once disposed, every call throws and the info reports only fallbacks.
      Assert.Throws<IOException>(() => device.WriteBlock(0, new byte[1]));
      Assert.Throws<IOException>(() => device.SetTimeout(500));
      Assert.Throws<IOException>(() => device.DeviceInfo.UserId = "bench 7");
      AssertFallbacks(device.DeviceInfo);
    }
  }
}
