/*
 * Static entry points for version query, initialization, enumeration, cleanup and log level, each
 * forwarding to SystemConnector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace BeastLink {
  public sealed class LibraryInterface {
    public static Version Version {
      get {
        int major = 0;
        int minor = 0;
        int fix = 0;
        SystemConnector.BlGetVersion(ref major, ref minor, ref fix);
        return new Version(major, minor, fix);
      }
    }

    /// <summary>
    /// Incremented by every Enumerate call; EnumeratedDevice compares against it to reject stale
    /// entries.
    /// </summary>
    internal static int _enumRound = 0;

    public static void Init() {
      SystemConnector.BlInit();
    }

    public static IList<EnumeratedDevice> Enumerate(int vid, int pid) {
      _enumRound++;
      // Builds one entry per index from zero below the reported count, each with its own
      // DeviceInfo; a count of 3 yields indices 0, 1 and 2.
      return Enumerable.Range(0, SystemConnector.BlEnumerate(vid, pid))
          .Select(x => new EnumeratedDevice(new DeviceInfo(vid, pid), x, _enumRound))
          .ToList();
    }

    public static void Cleanup() {
      // An IOException here is swallowed, so Cleanup never passes that exception on.
      try {
        SystemConnector.BlCleanup();
      } catch (IOException) {
        // ignored
      }
    }
    
    public static void SetLogLevel(int level) {
      SystemConnector.BlSetLogLevel(level);
    }
  }
}
