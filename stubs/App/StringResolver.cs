// Stand-in for the program's hidden string table. The real table is not part of this source;
// this one decodes nothing and returns each id's digits as text, so code that looks up a
// string by id gets a stable, distinct value for every id.
using System.Globalization;

public static class StringResolver {
  public static string Lookup( int id ) => id.ToString( CultureInfo.InvariantCulture );
}
