/*
 * Checks that Theme.FromName maps the name of each of the four ThemeProvider themes back to a
 * theme of the same type and source. It also checks that the four sources differ and that an
 * unknown or null name gives null.
 */
using System.Linq;
using belreren.Themes;
using Xunit;

namespace App.Tests {
  public class ThemeTests {
    [Fact]
    public void FromNameFindsEachOfTheFourThemesAndNullForAnUnknownName() {
      Theme[] themes = { ThemeProvider.GetFirstTheme(), ThemeProvider.GetSecondTheme(), ThemeProvider.GetThirdTheme(), ThemeProvider.GetFourthTheme() };
      foreach( Theme theme in themes ) {
        Theme found = Theme.FromName( theme.Name );
        Assert.IsType( theme.GetType(), found );
        Assert.Equal( theme.Source, found.Source );
      }
      Assert.Equal( 4, themes.Select( t => t.Source ).Distinct().Count() );
      Assert.Null( Theme.FromName( "no such theme" ) );
      Assert.Null( Theme.FromName( null ) );
    }
  }
}
