using belreren.Themes;
    
[dm]
public sealed class PlayerTheme : Theme
{
    /// <summary>
    /// Sets the display name when the theme is constructed, so every instance from Create gets it.
    /// </summary>
    public PlayerTheme()
    {
        Name = StringResolver.Lookup(-465992331);
    }
	
	public static PlayerTheme Create()
	{
	return new PlayerTheme();	
    }
}
