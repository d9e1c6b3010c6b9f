using belreren.Themes;

/// <summary>
/// The third of the player's themes (see ThemeProvider).
/// </summary>
public sealed class ThemeSourceThree : Theme
{
    public ThemeSourceThree()
    {
        Name = StringResolver.Lookup(-465979165);
        Source = new System.Uri("/belreren/Themes/ThemeSourceThree.xaml", System.UriKind.Relative);
    }

    public static ThemeSourceThree Create()
    {
        return new ThemeSourceThree();
    }
}
