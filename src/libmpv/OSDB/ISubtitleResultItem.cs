using System.Threading.Tasks;

namespace libmpv.OSDB {
  /// <summary>
  /// One hit of an online subtitle search.
  /// </summary>
  public interface ISubtitleResultItem {
    string Name { get; }
    string Language { get; }
    string Rating { get; }
    string Release { get; }

    /// <summary>
    /// Downloads the subtitle file into the folder (null: the temporary folder) and returns its
    /// local path, or null when the download failed.
    /// </summary>
    Task<string> Download( string folder );
  }
}
