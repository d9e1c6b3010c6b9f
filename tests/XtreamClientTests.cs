/*
 * Tests ConnectApi against TestServer. The tests cover listing categories, series and streams for
 * all categories or one, loading a series' episodes and a channel's guide, and building stream
 * addresses. They also expect empty results for refused credentials or a server that no longer
 * listens.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using Xunit;

namespace App.Tests {
  public class XtreamClientTests {
    [Fact]
    public async Task AccountListsCategoriesAndStreamsOfAllOrOneCategory() {
      using var server = new TestServer();

      // A null category gives every stream. The key from the string table is expected to give the
      // same three entries, and "1" limits the list to the news category.
      CategoryData all = await ConnectApi.GetCategoryAsync( server.BaseUrl, server.User, server.Password, null, null, CancellationToken.None );
      CategoryData allByKey = await ConnectApi.GetCategoryAsync( server.BaseUrl, server.User, server.Password, null, StringResolver.Lookup( -465980557 ), CancellationToken.None );
      CategoryData news = await ConnectApi.GetCategoryAsync( server.BaseUrl, server.User, server.Password, null, "1", CancellationToken.None );

      Assert.Equal( new[] { "News", "Sport", "Films" }, all.GetCategories().OfType<XtreamCategory>().Select( c => c.category_name ) );
      // Series arrive among the categories as XtreamSeries items, not among the entries.
      Assert.Equal( 301, Assert.Single( all.GetCategories().OfType<XtreamSeries>() ).series_id );
      Assert.Equal( new[] { "News One", "Sport One", "A Film" }, all.GetEntries().Select( e => e.Title ) );
      // Numbering runs from 1 across the combined list, live and film streams alike.
      Assert.Equal( new[] { 1, 2, 3 }, all.GetEntries().Select( e => e.Number ) );
      Assert.Equal( 3, allByKey.GetEntries().Count );
      M3UEntry film = all.GetEntries()[2];
      // A film's Url holds only its container extension, and its id is kept separately for
      // building the address.
      Assert.Equal( ( "201", "mkv", ConnectMode.Vod, "movie" ), ( film.Id, film.Url, film.UrlType, film.StreamType ) );
      M3UEntry channel = Assert.Single( news.GetEntries() );
      // A live channel's Url holds its stream id, 101, rather than a full address.
      Assert.Equal( ( "News One", "101", "101", ConnectMode.Live ), ( channel.Title, channel.Id, channel.Url, channel.UrlType ) );
    }

    [Fact]
    public async Task SeriesEpisodesComeInSeasonOrderAndGuideIsDecoded() {
      using var server = new TestServer();

      // The episodes of series 301 come back as one list in season order, each with its own id.
      CategoryData series = await ConnectApi.GetSeriesAsync( server.BaseUrl, server.User, server.Password, null, "301", CancellationToken.None );
      // The argument order differs from GetCategoryAsync, with the base address fourth here.
      List<XtreamEpgListings> guide = await ConnectApi.GetEpgListingsAsync( null, server.User, server.Password, server.BaseUrl, "101", CancellationToken.None );

      Assert.Equal( new[] { "400", "401", "402" }, series.GetEntries().Select( e => e.Id ) );
      M3UEntry first = series.GetEntries()[0];
      // Episode duration is in seconds, and the Url again holds only the container extension.
      Assert.Equal( ( 1, "First season, first", "mp4", 1300d, ConnectMode.Vod, "series" ), ( first.Number, first.Title, first.Url, first.Duration, first.UrlType, first.StreamType ) );
      XtreamEpgListings listing = Assert.Single( guide );
      // The server sends title and description in Base64, and they must arrive decoded.
      Assert.Equal( ( "Morning News", "The headlines", 1704096000L, 1704099600L ), ( listing.title, listing.description, listing.start_timestamp, listing.stop_timestamp ) );
    }

    [Fact]
    public void StreamAddressIsBuiltFromTheEntryAndTheAccount() {
      // For Live the id 101 is the fifth argument and ts the last, giving live/u/p/101.ts under
      // the base address with its trailing slash kept single.
      Assert.Equal( "http://host:8080/live/u/p/101.ts", ConnectApi.BuildStreamUrl( null, "u", "p", "http://host:8080/", "101", ConnectMode.Live, "live", "live", "ts" ) );
      // For Vod the fifth argument, mp4, becomes the extension, the eighth, 402, becomes the id,
      // and "series" the path segment. A base address without a trailing slash still gets exactly
      // one.
      Assert.Equal( "http://host:8080/series/u/p/402.mp4", ConnectApi.BuildStreamUrl( null, "u", "p", "http://host:8080", "mp4", ConnectMode.Vod, "series", "402", "ts" ) );
    }

    [Fact]
    public async Task WrongPasswordOrUnreachableServerGivesNoEntries() {
      // Disposing the server at once leaves an address whose port no longer listens.
      string unreachable;
      using( var closed = new TestServer() ) {
        unreachable = closed.BaseUrl;
      }
      using var server = new TestServer();

      // A refused login and a failed connection must both give empty results instead of throwing.
      foreach( var (address, password) in new[] { (server.BaseUrl, "wrong"), (unreachable, server.Password) } ) {
        Assert.Empty( ( await ConnectApi.GetCategoryAsync( address, server.User, password, null, null, CancellationToken.None ) ).GetEntries() );
        Assert.Empty( ( await ConnectApi.GetSeriesAsync( address, server.User, password, null, "301", CancellationToken.None ) ).GetEntries() );
        Assert.Empty( await ConnectApi.GetEpgListingsAsync( null, server.User, password, address, "101", CancellationToken.None ) );
      }
    }
  }
}
