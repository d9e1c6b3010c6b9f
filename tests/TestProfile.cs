using System;
using System.IO;

namespace App.Tests {
  /// <summary>
  /// Points the user profile (ApplicationData and Personal) at a temporary folder, so no test
  /// touches the real one. Every test that reaches the profile calls Use first.
  /// </summary>
  internal static class TestProfile {
    /// <summary>
    /// There is one root per test process, because the static constructor runs only once.
    /// </summary>
    public static readonly string Root = Path.Combine( Path.GetTempPath(), "app-tests-" + Guid.NewGuid().ToString( "N" ) );

    static TestProfile() {
      // Personal is the Documents folder and ApplicationData the .config folder, which
      // GetFolderPath reports only once they exist.
      Directory.CreateDirectory( Path.Combine( Root, "Documents" ) );
      Directory.CreateDirectory( Path.Combine( Root, ".config" ) );
      // On Unix, .NET takes Personal and ApplicationData from HOME and XDG_CONFIG_HOME, so these
      // variables move both folders.
      Environment.SetEnvironmentVariable( "HOME", Root );
      Environment.SetEnvironmentVariable( "XDG_CONFIG_HOME", Path.Combine( Root, ".config" ) );
    }

    public static string Use() => Root;
  }
}
