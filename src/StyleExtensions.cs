using System;
using System.Windows;

/// <summary>
/// Merges the setters, triggers and resources of one style into another.
/// </summary>
internal static class StyleExtensions {
  /// <summary>
  /// Both arguments are required. A null for either throws ArgumentNullException.
  /// </summary>
  public static void MergeStyle( this Style style, Style other ) {
    if( style == null ) {
      throw new ArgumentNullException( StringResolver.Lookup( -465974781 ) );
    }
    if( other == null ) {
      throw new ArgumentNullException( StringResolver.Lookup( -465974760 ) );
    }

    // Narrow the target type when the merged style targets a more derived type
    if( style.TargetType.IsAssignableFrom( other.TargetType ) ) {
      style.TargetType = other.TargetType;
    }

    // The base style is merged first, so its setters and triggers come before those of other.
    // Resource keys from other overwrite earlier ones.
    if( other.BasedOn != null ) {
      MergeStyle( style, other.BasedOn );
    }

    foreach( SetterBase setter in other.Setters ) {
      style.Setters.Add( setter );
    }

    foreach( TriggerBase trigger in other.Triggers ) {
      style.Triggers.Add( trigger );
    }

    foreach( object key in other.Resources.Keys ) {
      style.Resources[key] = other.Resources[key];
    }
  }
}
