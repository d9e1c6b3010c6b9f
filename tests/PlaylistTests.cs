/*
 * Exercises PlaylistLoader on files, streams and an Xtream account. The tests cover M3U parsing
 * into numbered entries, release of the file after a cancelled load, tolerance of empty or
 * malformed input, and reading account details from TestServer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using Xunit;

namespace App.Tests {
  public class PlaylistTests {
    [Fact]
    public async Task FileIsParsedIntoNumberedEntriesWithTheirAttributes() {
      string path = Path.Combine( TestProfile.Use(), "list.m3u8" );
      // The text mixes a blank line, a comment line, and LF with CRLF endings. Only the two EXTINF
      // and address pairs should become entries, and the quoted group title keeps its comma.
      File.WriteAllText( path, "#EXTM3U\n\n#EXTINF:-1 tvg-id=\"news.uk\" tvg-logo=\"http://logo/n.png\" group-title=\"News, World\",News One\nhttp://host/news.ts\n# a comment\n#EXTINF:125.5,Clip\r\nhttp://host/clip.mp4\r\n" );

      var entries = (List<M3UEntry>) await PlaylistLoader.LoadFromFileAsync( path, CancellationToken.None );

      Assert.Equal( 2, entries.Count );
      M3UEntry news = entries[0];
      // Numbers count entries from 1, and a duration of -1 is kept as given.
      Assert.Equal( ( 1, "News One", "http://host/news.ts", -1d ), ( news.Number, news.Title, news.Url, news.Duration ) );
      Assert.Equal( ( "news.uk", "http://logo/n.png", "News, World" ), ( news.Id, news.LogoUrl, news.Group ) );
      Assert.Equal( ( 2, "Clip", "http://host/clip.mp4", 125.5 ), ( entries[1].Number, entries[1].Title, entries[1].Url, entries[1].Duration ) );
    }

    [Fact]
    public async Task CancelledFileLoadLeavesTheFileFree() {
      string path = Path.Combine( TestProfile.Use(), "cancelled.m3u" );
      File.WriteAllText( path, "http://host/a\n" );

      // A token created already cancelled must make the load throw.
      await Assert.ThrowsAnyAsync<OperationCanceledException>( () => PlaylistLoader.LoadFromFileAsync( path, new CancellationToken( true ) ) );

      // Opening with FileShare.None succeeds only if the loader closed its handle despite the
      // cancellation.
      using( File.Open( path, FileMode.Open, FileAccess.ReadWrite, FileShare.None ) ) { }
    }

    [Fact]
    public async Task EmptyOrMalformedStreamGivesOnlyTheAddressesItHolds() {
      var empty = (List<M3UEntry>) await PlaylistLoader.LoadFromStreamAsync( new MemoryStream(), CancellationToken.None );
      Assert.Empty( empty );

      // The first EXTINF has a non-numeric duration and no address, and a second EXTINF follows
      // before any address. A bare address without EXTINF and a trailing EXTINF without an address
      // end the input.
      var stream = new MemoryStream( Encoding.UTF8.GetBytes( "#EXTINF:abc,Lost title\n#EXTINF:x tvg-logo=\"l\"\nhttp://host/a\nhttp://host/bare\n#EXTINF:-1,No address\n" ) );
      var entries = (List<M3UEntry>) await PlaylistLoader.LoadFromStreamAsync( stream, CancellationToken.None );

      Assert.Equal( 2, entries.Count );
      // With no comma there is no title, so the title falls back to the address. The logo comes
      // from the latest EXTINF, the earlier title is dropped, and an unreadable duration gives -1.
      Assert.Equal( ( 1, "http://host/a", "l", -1d ), ( entries[0].Number, entries[0].Title, entries[0].LogoUrl, entries[0].Duration ) );
      Assert.Equal( ( 2, "http://host/bare", null, -1d ), ( entries[1].Number, entries[1].Title, entries[1].LogoUrl, entries[1].Duration ) );
    }

    [Fact]
    public async Task UserInfoIsReadFromTheAccountAddressAndAWrongPasswordGivesNoExpiry() {
      using var server = new TestServer();

      // GetAccountUrl builds the request from the base address and the credentials. TestServer
      // answers a wrong password with auth 0 and no user details.
      MagUserInfo info = await PlaylistLoader.GetUserInfoAsync( ConnectApi.GetAccountUrl( server.BaseUrl, server.User, server.Password ), CancellationToken.None );
      MagUserInfo refused = await PlaylistLoader.GetUserInfoAsync( ConnectApi.GetAccountUrl( server.BaseUrl, server.User, "wrong" ), CancellationToken.None );

      Assert.Equal( ( "Active", "1893456000", "0", "2" ), ( info.status, info.exp_date, info.active_cons, info.max_connections ) );
      // The refused result may be null or may lack an expiry, and either passes.
      Assert.Null( refused?.exp_date );
    }
  }
}
