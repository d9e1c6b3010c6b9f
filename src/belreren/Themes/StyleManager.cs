using System.Linq;
using System.Windows;

namespace belreren.Themes
{
    /// <summary>
    /// Applies a theme by swapping its ResourceDictionary into a set of resources, so every
    /// DynamicResource brush follows at once.
    /// </summary>
    public static class StyleManager
    {
        public static void SetAppTheme(Theme theme) => SetAppTheme(Application.Current.Resources, theme);

        /// <summary>
        /// Removes the merged dictionary of whichever theme is applied now, then merges the given
        /// theme's dictionary.
        /// </summary>
        public static void SetAppTheme(ResourceDictionary resources, Theme theme)
        {
            foreach (ResourceDictionary applied in resources.MergedDictionaries.Where(d => Theme.All.Any(t => t.Source == d.Source)).ToList())
            {
                resources.MergedDictionaries.Remove(applied);
            }
            resources.MergedDictionaries.Add(new ResourceDictionary { Source = theme.Source });
        }
    }
}
