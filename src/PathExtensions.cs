using System;
using System.IO;

/// <summary>
/// Builds file paths stamped with the current time.
/// </summary>
public static class PathExtensions {
  /// <summary>
  /// The timestamp uses UTC, so names sort consistently regardless of the local time zone.
  /// </summary>
  public static string CreateTimestampedFilePath( this string directory, string prefix, string extension ) {
    DateTime now = DateTime.UtcNow;
    string stamp = string.Format( StringResolver.Lookup( -465989523 ), now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Millisecond );

    if( !Directory.Exists( directory ) ) Directory.CreateDirectory( directory );

    string path = Path.Combine( directory, string.Format( StringResolver.Lookup( -465989589 ), prefix, stamp, extension ) );

    // Make sure the returned path is free to be written
    if( File.Exists( path ) ) File.Delete( path );

    return path;
  }
}
