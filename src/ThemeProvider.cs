/// <summary>
/// Gives access to the themes available to the player.
/// </summary>
public sealed class ThemeProvider {
  /// <summary>
  /// Each accessor returns the theme from its own source; the order defines first to fourth.
  /// </summary>
  public static belreren.Themes.Theme GetFirstTheme() => PlayerTheme.Create();
  public static belreren.Themes.Theme GetSecondTheme() => ThemeSourceTwo.Create();
  public static belreren.Themes.Theme GetThirdTheme() => ThemeSourceThree.Create();
  public static belreren.Themes.Theme GetFourthTheme() => ThemeSourceFour.Create();
}
