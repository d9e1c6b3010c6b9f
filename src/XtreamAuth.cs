using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// The Xtream client under the name the connect and stream-load code use; it is a ConnectApi.
/// </summary>
public sealed class XtreamAuth : ConnectApi {
  public static Task<CategoryData> LoadAsync( string server, string user, string pass, string userAgent, string categoryId, CancellationToken token ) => GetCategoryAsync( server, user, pass, userAgent, categoryId, token );

  public static Task<CategoryData> LoginAsync( string server, string user, string pass, string userAgent, string categoryId, CancellationToken token ) => GetCategoryAsync( server, user, pass, userAgent, categoryId, token );
}
