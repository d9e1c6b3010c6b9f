/*
 * Deserializes JSON text with Newtonsoft.Json through one shared settings object. Its contract
 * resolver checks each member for JsonDefaultValueAttribute and turns the attribute's text into
 * that member's default value, so a key the JSON lacks still gets a value.
 */
using System;
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace libmpv.Json {
  /// <summary>
  /// Reads JSON text into objects. A key that the text lacks takes the member's
  /// JsonDefaultValueAttribute value, when it has one.
  /// </summary>
  public static class JsonParser {
    private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ContractResolver = new DefaultValueResolver() };

    public static T FromJson<T>( string json ) => JsonConvert.DeserializeObject<T>( json, Settings );

    private sealed class DefaultValueResolver : DefaultContractResolver {
      protected override JsonProperty CreateProperty( MemberInfo member, MemberSerialization memberSerialization ) {
        JsonProperty property = base.CreateProperty( member, memberSerialization );
        var attribute = member.GetCustomAttribute<JsonDefaultValueAttribute>();
        if( attribute != null ) {
          // Converted with the invariant culture, so "1.5" reads alike in every locale; text that
          // cannot become the member's type throws while the contract is built.
          property.DefaultValue = Convert.ChangeType( attribute.Value, property.PropertyType, CultureInfo.InvariantCulture );
          // Populate makes the serializer assign DefaultValue when the key is absent.
          property.DefaultValueHandling = DefaultValueHandling.Populate;
        }
        return property;
      }
    }
  }
}
