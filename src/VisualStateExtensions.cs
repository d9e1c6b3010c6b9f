/*
 * Reads the VisualStateManager groups of an element and flattens them into their states,
 * optionally keeping only one group or state name. Null stands for nothing found at each level,
 * and FilterVisualStateGroups turns a null state result for a group into an empty sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

/// <summary>
/// Queries the visual state groups and visual states of elements.
/// </summary>
internal static class VisualStateExtensions {
  /// <summary>
  /// FindVisualStateGroups keeps every group when the name it gets is blank or whitespace.
  /// </summary>
  public static IEnumerable<VisualStateGroup> GetVisualStateGroups( this FrameworkElement element ) =>
      FindVisualStateGroups( element, StateGroupNames.All().Name );

  public static IEnumerable<VisualState> GetAllVisualStates( this FrameworkElement element ) =>
      FilterVisualStateGroups( GetVisualStateGroups( element ), StateNames.All().Name );

  /// <summary>
  /// Null groups give null, but a group with no states adds nothing instead of breaking SelectMany.
  /// </summary>
  public static IEnumerable<VisualState> FilterVisualStateGroups( this IEnumerable<VisualStateGroup> groups, string stateName ) =>
      groups?.SelectMany( group => FilterVisualStates( group, stateName ) ?? Enumerable.Empty<VisualState>() );

  public static IEnumerable<VisualState> FilterVisualStates( this VisualStateGroup group, string stateName ) {
    if( group == null ) {
      return null;
    }

    IEnumerable<VisualState> states = GetStates( group );
    if( string.IsNullOrWhiteSpace( stateName ) ) {
      return states;
    }

    return states?.Where( state => state.Name == stateName );
  }

  /// <summary>
  /// ToArray forces every cast now, so an entry that is not a VisualStateGroup is caught here and
  /// yields null rather than failing later during enumeration.
  /// </summary>
  public static IEnumerable<VisualStateGroup> FindVisualStateGroups( this FrameworkElement element, string groupName ) {
    IList groups = VisualStateManager.GetVisualStateGroups( element );
    if( groups == null ) {
      return null;
    }

    IEnumerable<VisualStateGroup> typedGroups;
    try {
      typedGroups = groups.Cast<VisualStateGroup>().ToArray();
      if( !typedGroups.Any() ) {
        return null;
      }
    } catch( InvalidCastException ) {
      return null;
    }

    return string.IsNullOrWhiteSpace( groupName ) ? typedGroups : typedGroups.Where( group => group.Name == groupName );
  }

  public static IEnumerable<VisualState> GetStates( this VisualStateGroup group ) {
    if( group == null ) {
      return null;
    }

    // An empty States collection gives null, not an empty sequence.
    return group.States.Count == 0 ? null : group.States.Cast<VisualState>();
  }
}
