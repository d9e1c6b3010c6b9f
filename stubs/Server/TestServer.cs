// Stand-in for the web servers that the tests reach, compiled into the tests only: an Xtream API
// (player_api.php) and a plain file host for playlists, logos and subtitles.
//
// Use: `using var server = new TestServer();` starts an HttpListener on 127.0.0.1 on a free port;
// `server.BaseUrl` is its address with a trailing slash ("http://127.0.0.1:PORT/"). Files are
// registered in code with `server.AddFile("sub/name.srt", bytesOrText)` and served at
// BaseUrl + "sub/name.srt"; any other path answers 404. player_api.php answers from the data file
// xtream.json beside the test assembly (Server/xtream.json): the account is its username/password,
// wrong credentials get `{"user_info":{"auth":0}}`, and each action is computed from the request
// (category_id filters streams and series, series_id picks the episodes, stream_id the guide,
// whose title and description are sent in Base64 as Xtream servers do). Dispose stops it.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace App.Tests {
  public sealed class TestServer : IDisposable {
    private readonly HttpListener listener = new HttpListener();
    private readonly ConcurrentDictionary<string, byte[]> files = new ConcurrentDictionary<string, byte[]>( StringComparer.OrdinalIgnoreCase );
    private readonly JsonObject data = JsonNode.Parse( File.ReadAllText( Path.Combine( AppContext.BaseDirectory, "Server", "xtream.json" ) ) ).AsObject();

    public TestServer() {
      var probe = new TcpListener( IPAddress.Loopback, 0 );
      probe.Start();
      int port = ( (IPEndPoint) probe.LocalEndpoint ).Port;
      probe.Stop();
      BaseUrl = "http://127.0.0.1:" + port + "/";
      listener.Prefixes.Add( BaseUrl );
      listener.Start();
      Task.Run( ServeAsync );
    }

    public string BaseUrl { get; }

    /// <summary>The account that player_api.php accepts.</summary>
    public string User => (string) data["username"];

    public string Password => (string) data["password"];

    public void AddFile( string path, byte[] content ) => files[path.TrimStart( '/' )] = content;

    public void AddFile( string path, string text ) => AddFile( path, Encoding.UTF8.GetBytes( text ) );

    public void Dispose() => listener.Close();

    private async Task ServeAsync() {
      while( listener.IsListening ) {
        HttpListenerContext context;
        try {
          context = await listener.GetContextAsync();
        } catch( Exception ) {
          return;
        }

        string path = context.Request.Url.AbsolutePath.TrimStart( '/' );
        byte[] body = path == "player_api.php" ? Encoding.UTF8.GetBytes( Answer( context.Request ).ToJsonString() ) : files.TryGetValue( path, out byte[] file ) ? file : null;
        context.Response.StatusCode = body == null ? 404 : 200;
        if( body != null ) await context.Response.OutputStream.WriteAsync( body );
        context.Response.Close();
      }
    }

    private JsonNode Answer( HttpListenerRequest request ) {
      var query = request.QueryString;
      if( query["username"] != User || query["password"] != Password ) return new JsonObject { ["user_info"] = new JsonObject { ["auth"] = 0 } };

      string category = query["category_id"];
      switch( query["action"] ) {
        case null:
          return new JsonObject { ["user_info"] = data["user_info"].DeepClone() };
        case "get_live_categories":
          return data["categories"]["live"].DeepClone();
        case "get_vod_categories":
          return data["categories"]["vod"].DeepClone();
        case "get_series_categories":
          return data["categories"]["series"].DeepClone();
        case "get_live_streams":
          return InCategory( "live_streams", category );
        case "get_vod_streams":
          return InCategory( "vod_streams", category );
        case "get_series":
          return InCategory( "series", category );
        case "get_series_info":
          return data["series_info"][query["series_id"] ?? string.Empty]?.DeepClone() ?? new JsonObject();
        case "get_short_epg":
          var listings = new JsonArray();
          foreach( JsonNode listing in data["epg"][query["stream_id"] ?? string.Empty]?.AsArray() ?? new JsonArray() ) {
            JsonNode copy = listing.DeepClone();
            copy["title"] = Convert.ToBase64String( Encoding.UTF8.GetBytes( (string) listing["title"] ) );
            copy["description"] = Convert.ToBase64String( Encoding.UTF8.GetBytes( (string) listing["description"] ) );
            listings.Add( copy );
          }
          return new JsonObject { ["epg_listings"] = listings };
        default:
          return new JsonArray();
      }
    }

    private JsonArray InCategory( string list, string category ) {
      return new JsonArray( data[list].AsArray().Where( item => category == null || (string) item["category_id"] == category ).Select( item => item.DeepClone() ).ToArray() );
    }
  }
}
