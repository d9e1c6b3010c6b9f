using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;

/// <summary>
/// Strongly typed access to the localized string resources.
/// </summary>
[GeneratedCode( "System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0" )]
[DebuggerNonUserCode]
internal sealed class LocalizedStrings {
  private static System.Resources.ResourceManager _resourceManager;
  private static CultureInfo _culture;

  internal LocalizedStrings() {
  }

  internal static System.Resources.ResourceManager ResourceManager() {
    if( _resourceManager == null ) {
      var manager = new System.Resources.ResourceManager( StringResolver.Lookup( -465974682 ), typeof( LocalizedStrings ).Assembly );
      _resourceManager = manager;
    }

    return _resourceManager;
  }

  internal static CultureInfo GetCulture() {
    return _culture;
  }

  internal static void SetCulture( CultureInfo culture ) {
    _culture = culture;
  }
}
