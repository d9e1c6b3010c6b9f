using belreren.Themes;
    
[dm]
public sealed class PlayerTheme : Theme
{
    /// <summary>
    /// Sets the display name and dictionary when the theme is constructed, so every instance from Create gets them.
    /// </summary>
    public PlayerTheme()
    {
        Name = StringResolver.Lookup(-465992331);
        Source = new System.Uri("/belreren/Themes/PlayerTheme.xaml", System.UriKind.Relative);
    }
	
	public static PlayerTheme Create()
	{
	return new PlayerTheme();	
    }
}
