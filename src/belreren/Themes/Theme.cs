using System;
using System.Collections.Generic;

namespace belreren.Themes
{
    /// <summary>
    /// One look of the program: a display name and the ResourceDictionary that holds its brushes.
    /// </summary>
    public class Theme
    {
        public string Name { get; set; }

        /// <summary>
        /// Address of the theme's ResourceDictionary, relative to the application.
        /// </summary>
        public Uri Source { get; set; }

        /// <summary>
        /// The program's four themes in ThemeProvider's order; the first is the default look.
        /// </summary>
        public static IEnumerable<Theme> All => new[] { ThemeProvider.GetFirstTheme(), ThemeProvider.GetSecondTheme(), ThemeProvider.GetThirdTheme(), ThemeProvider.GetFourthTheme() };

        /// <summary>
        /// The theme with exactly this name, or null when no theme has it.
        /// </summary>
        public static Theme FromName(string name)
        {
            foreach (Theme theme in All)
            {
                if (theme.Name == name)
                {
                    return theme;
                }
            }
            return null;
        }
    }
}
