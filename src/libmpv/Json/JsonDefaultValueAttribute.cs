using System;

namespace libmpv.Json {
  /// <summary>
  /// The value, as invariant text, that JsonParser gives a member whose key the JSON lacks.
  /// </summary>
  [AttributeUsage( AttributeTargets.Property | AttributeTargets.Field )]
  public sealed class JsonDefaultValueAttribute : Attribute {
    public JsonDefaultValueAttribute( string value ) {
      Value = value;
    }

    public string Value { get; }
  }
}
