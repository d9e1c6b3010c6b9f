using Newtonsoft.Json;

namespace libmpv.Json {
  /// <summary>
  /// Writes objects as JSON text.
  /// </summary>
  public static class JsonWriter {
    public static string ToJson( object value ) => JsonConvert.SerializeObject( value, Formatting.Indented );
  }
}
