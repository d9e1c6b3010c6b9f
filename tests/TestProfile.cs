using System;
using System.IO;

namespace App.Tests {
  /// <summary>
  /// Points the user profile (ApplicationData and Personal) at a temporary folder, so no test
  /// touches the real one. Every test that reaches the profile calls Use first.
  /// </summary>
  internal static class TestProfile {
    public static readonly string Root = Path.Combine( Path.GetTempPath(), "app-tests-" + Guid.NewGuid().ToString( "N" ) );

    static TestProfile() {
      // Personal is the Documents folder, which GetFolderPath reports only once it exists.
      Directory.CreateDirectory( Path.Combine( Root, "Documents" ) );
      Environment.SetEnvironmentVariable( "HOME", Root );
      Environment.SetEnvironmentVariable( "XDG_CONFIG_HOME", Path.Combine( Root, ".config" ) );
    }

    public static string Use() => Root;
  }
}
