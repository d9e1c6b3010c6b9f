using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace libmpv.Extensions {
  /// <summary>
  /// Null-tolerant string helpers. A null string counts as empty everywhere.
  /// </summary>
  public static class StringExtensions {
    public static readonly string Empty = string.Empty;

    public static readonly Encoding UTF8 = Encoding.UTF8;

    public static bool IsNullOrEmpty( this string value ) => string.IsNullOrEmpty( value );

    /// <summary>
    /// True when the string has at least one character.
    /// </summary>
    public static bool Any( this string value ) => !string.IsNullOrEmpty( value );

    /// <summary>
    /// The first character, or '\0' for a null or empty string.
    /// </summary>
    public static char FirstOrDefault( this string value ) => string.IsNullOrEmpty( value ) ? '\0' : value[0];

    public static bool IsHttp( this string value ) =>
        value != null && ( value.StartsWith( "http://", StringComparison.OrdinalIgnoreCase ) || value.StartsWith( "https://", StringComparison.OrdinalIgnoreCase ) );

    /// <summary>
    /// The lowest index at which any of the values occurs, or -1 when none does.
    /// </summary>
    public static int IndexOfAnyArray( this string value, string[] values, StringComparison comparison ) {
      int found = -1;
      if( value == null ) return found;
      foreach( string item in values ) {
        if( string.IsNullOrEmpty( item ) ) continue;
        int index = value.IndexOf( item, comparison );
        if( index != -1 && ( found == -1 || index < found ) ) found = index;
      }
      return found;
    }

    /// <summary>
    /// The file name part of a path, or an empty string when the path is null or invalid.
    /// </summary>
    public static string SafeFileName( this string path ) {
      try {
        return Path.GetFileName( path ) ?? Empty;
      } catch( ArgumentException ) {
        return Empty;
      }
    }

    /// <summary>
    /// The extension of a path with its dot, or an empty string when there is none.
    /// </summary>
    public static string SafeExtension( this string path ) {
      try {
        return Path.GetExtension( path ) ?? Empty;
      } catch( ArgumentException ) {
        return Empty;
      }
    }

    public static string FastToUpper( this string value ) => value?.ToUpperInvariant();

    /// <summary>
    /// Ordinal comparison; two nulls are equal.
    /// </summary>
    public static bool EqualsFast( this string value, string other ) => string.Equals( value, other, StringComparison.Ordinal );

    /// <summary>
    /// Trims the given characters, or white space when none are given. Null gives an empty string.
    /// </summary>
    public static string SafeTrim( this string value, params char[] trimChars ) =>
        value == null ? Empty : trimChars.Length == 0 ? value.Trim() : value.Trim( trimChars );

    public static string UnsafeSubstring( this string value, int startIndex, int length ) => value.Substring( startIndex, length );

    /// <summary>
    /// A Unix time in seconds as a local date and time in the current culture.
    /// </summary>
    public static string UnixTimestampToString( long timestamp ) =>
        DateTimeOffset.FromUnixTimeSeconds( timestamp ).LocalDateTime.ToString( CultureInfo.CurrentCulture );

    public static long CurrentUnixTimestamp() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
  }
}
