/*
 * Checks that CreateTimestampedFilePath creates a missing folder and returns a path inside it. It
 * must also give a free path after a file has been written at the previous one.
 */
using System.IO;
using Xunit;

namespace App.Tests {
  public class PathExtensionsTests {
    [Fact]
    public void CreatesTheFolderAndClearsAFileInTheWay() {
      // A random parent keeps runs apart, and the nested folder does not exist yet, so the first
      // call must create both levels.
      string folder = Path.Combine( Path.GetTempPath(), "app-tests-" + Path.GetRandomFileName(), "snapshots" );

      string first = folder.CreateTimestampedFilePath( "shot", ".png" );
      Assert.True( Directory.Exists( folder ) );
      Assert.Equal( folder, Path.GetDirectoryName( first ) );

      File.WriteAllText( first, "in the way" );
      string second = folder.CreateTimestampedFilePath( "shot", ".png" );
      Assert.False( File.Exists( second ) );
    }
  }
}
