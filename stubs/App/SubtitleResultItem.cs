// Stand-in for one hit of the online subtitle service's search (libmpv.OSDB.ISubtitleResultItem).
// The service is not part of this source: a hit is made from its fields and the address of its
// file, and Download fetches that file over HTTP into a local folder.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using libmpv.Extensions;

namespace libmpv.OSDB {
  public sealed class SubtitleResultItem : ISubtitleResultItem {
    private readonly string downloadUrl;

    public SubtitleResultItem( string name, string language, string rating, string release, string downloadUrl ) {
      Name = name;
      Language = language;
      Rating = rating;
      Release = release;
      this.downloadUrl = downloadUrl;
    }

    public string Name { get; }
    public string Language { get; }
    public string Rating { get; }
    public string Release { get; }

    /// <summary>
    /// Saves the file under the last segment of its address. On any failure a partly written file
    /// is removed and the result is null.
    /// </summary>
    public async Task<string> Download( string folder ) {
      string path = null;
      try {
        var address = new Uri( downloadUrl );
        path = Path.Combine( folder ?? Path.GetTempPath(), address.LocalPath.SafeFileName() );
        using( var client = new WebClient() ) {
          await client.DownloadFileTaskAsync( address, path );
        }
        return path;
      } catch( Exception ) {
        if( path != null && File.Exists( path ) ) File.Delete( path );
        return null;
      }
    }
  }
}
