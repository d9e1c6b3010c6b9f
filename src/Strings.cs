/// <summary>
/// The hidden string table under the name the player page uses.
/// </summary>
public static class Strings {
  public static string Lookup( int id ) => StringResolver.Lookup( id );
}
