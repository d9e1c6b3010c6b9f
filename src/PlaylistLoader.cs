/*
 * Turns a file path, a web address or an open stream into a parsed playlist list, and fetches
 * subscriber details as JSON. File and web loads both end in LoadFromStreamAsync, which parses on
 * a worker thread. Web loads take their headers, timeouts and certificate check from
 * CreateRequest. Web and user-info calls report failures as null, while a file load lets its
 * exceptions reach the caller.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using App.Player;
using libmpv.Extensions;
using libmpv.Json;
using belreren.M3U.Xtream.Entities;

/// <summary>
/// Loads playlists and subscriber details from files, web addresses and streams.
/// </summary>
public sealed partial class PlaylistLoader {
  public static async Task<IList> LoadFromFileAsync( string path, CancellationToken token ) {
    // The stream is disposed only after parsing completes, because the await sits inside the using
    // block.
    using( var stream = new FileStream( path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.Asynchronous ) ) {
      return await LoadFromStreamAsync( stream, token );
    }
  }

  /// <summary>
  /// Returns null on a non-OK status, a missing body or any exception; GetResponse itself blocks
  /// until the response arrives.
  /// </summary>
  public static async Task<IList> LoadFromUrlAsync( string url, CancellationToken token ) {
    try {
      HttpWebRequest request = CreateRequest( url );
      using( var response = request.GetResponse() as HttpWebResponse ) {
        if( response != null && response.StatusCode == HttpStatusCode.OK ) {
          using( Stream stream = response.GetResponseStream() ) {
            if( stream != null ) {
              return await LoadFromStreamAsync( stream, token ).ConfigureAwait( false );
            }
          }
        }
      }
    } catch {
      return null;
    }

    return null;
  }

  [MethodImpl( MethodImplOptions.AggressiveInlining )]
  public static async Task<IList> LoadFromStreamAsync( Stream stream, CancellationToken token ) {
    // The token only keeps the parse from starting; once ParseEntries runs, cancelling has no
    // effect here.
    return await Task.Run( () => ParseEntries( stream ), token ).ConfigureAwait( false );
  }

  /// <summary>
  /// Yields null for empty content, JSON without user_info, or any error while reading or parsing.
  /// </summary>
  public static async Task<MagUserInfo> GetUserInfoAsync( string address, CancellationToken token ) {
    try {
      string json = await ReadContentAsync( address, token );
      if( !StringExtensions.IsNullOrEmpty( json ) ) {
        var api = JsonParser.FromJson<MagPlayerApi>( json );
        if( api?.user_info != null ) {
          return api.user_info;
        }
      }

      return null;
    } catch {
      return null;
    }
  }

  [MethodImpl( MethodImplOptions.AggressiveInlining )]
  private static async Task<string> ReadContentAsync( string address, CancellationToken token ) {
    return await Task.Run( () => ReadContent( address ), token ).ConfigureAwait( false );
  }

  internal static HttpWebRequest CreateRequest( string url ) {
    var uri = new Uri( url );
    var request = (HttpWebRequest) WebRequest.Create( uri );
    request.Method = StringResolver.Lookup( -465991146 );
    // Five seconds to get a response, then ten for each read or write on the response stream.
    request.Timeout = 5000;
    request.Referer = string.Format( StringResolver.Lookup( -465981591 ), uri.Host, uri.Port );
    request.UserAgent = MainWindow2.AppSettings.Instance.StbUserAgent;
    request.ReadWriteTimeout = 10000;
    request.KeepAlive = true;
    request.AllowAutoRedirect = true;
    // Accepts a server certificate only when there are no SSL policy errors.
    request.ServerCertificateValidationCallback = ( sender, certificate, chain, errors ) => errors == SslPolicyErrors.None;
    return request;
  }
}
