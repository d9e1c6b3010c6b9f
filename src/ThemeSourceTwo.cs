using belreren.Themes;

/// <summary>
/// The second of the player's themes (see ThemeProvider).
/// </summary>
public sealed class ThemeSourceTwo : Theme
{
    public ThemeSourceTwo()
    {
        Name = StringResolver.Lookup(-465979120);
        Source = new System.Uri("/belreren/Themes/ThemeSourceTwo.xaml", System.UriKind.Relative);
    }

    public static ThemeSourceTwo Create()
    {
        return new ThemeSourceTwo();
    }
}
