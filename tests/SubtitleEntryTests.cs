/*
 * Checks that a SubtitleEntry downloads a subtitle from TestServer, reporting Downloaded and the
 * saved path. A file the server lacks must end as Failed with a null path and leave no file
 * behind.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using belreren.Controls.Subtitles;
using libmpv.OSDB;
using Xunit;

namespace App.Tests {
  public class SubtitleEntryTests {
    /// <summary>
    /// The entry reports completion only through DownloadCompleteAction, so the helper waits on a
    /// TaskCompletionSource for the path and gives up after ten seconds.
    /// </summary>
    private static async Task<(SubtitleEntry entry, string path)> Download( TestServer server, string file ) {
      var entry = new SubtitleEntry( new SubtitleResultItem( "name", "en", "9", "release", server.BaseUrl + file ) );
      var done = new TaskCompletionSource<string>();
      entry.DownloadCompleteAction += path => done.SetResult( path );
      entry.Download();
      return (entry, await done.Task.WaitAsync( TimeSpan.FromSeconds( 10 ) ));
    }

    [Fact]
    public async Task DownloadSavesTheFileOrFailsWithNullWhenTheServerHasNone() {
      using var server = new TestServer();
      // A random name keeps a file from an earlier run from satisfying the checks.
      string name = Guid.NewGuid().ToString( "N" ) + ".srt";
      server.AddFile( "subs/" + name, "1\n00:00:01,000 --> 00:00:02,000\nHello\n" );

      var (entry, path) = await Download( server, "subs/" + name );
      Assert.Equal( "Downloaded", entry.DownloadState );
      Assert.Equal( name, Path.GetFileName( path ) );
      Assert.Contains( "Hello", File.ReadAllText( path ) );
      File.Delete( path );

      (entry, path) = await Download( server, "subs/missing-" + name );
      Assert.Equal( "Failed", entry.DownloadState );
      Assert.Null( path );
      // The server answers 404 for this path. The check looks in the temp folder, where
      // SubtitleResultItem saves when its folder is null.
      Assert.False( File.Exists( Path.Combine( Path.GetTempPath(), "missing-" + name ) ) );
    }
  }
}
