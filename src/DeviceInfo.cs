using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// The portal client under the name the connect and stream-load code use; it is a
/// PlayEntryResolver.
/// </summary>
public sealed class DeviceInfo : PlayEntryResolver {
  public static Task<CategoryData> LoadAsync( string categoryId, string portal, string mac, CancellationToken token ) => GetCategoryAsync( categoryId, portal, mac, token );

  public static Task<CategoryData> ConnectAsync( string name, string portal, string mac, CancellationToken token ) => GetCategoryAsync( name, portal, mac, token );

  /// <summary>
  /// Signs in to the portal again (with the MAC of its last session) and gives its name, the host;
  /// null when the portal does not answer.
  /// </summary>
  public static async Task<string> ResolveAsync( string portal, CancellationToken token ) {
    try {
      return await Task.Run( () => {
        string api = GetApiUrl( portal );
        Connect( api, null );
        return new Uri( api ).Host;
      }, token ).ConfigureAwait( false );
    } catch {
      return null;
    }
  }
}
