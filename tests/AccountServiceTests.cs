/*
 * Checks that accounts saved through AccountService load back in name order with their fields
 * intact, that saving an account again stores its new values instead of adding a second copy, and
 * that a removed account no longer loads.
 */
using System.Linq;
using App.Player;
using belreren.Classes;
using Xunit;

namespace App.Tests {
  public class AccountServiceTests {
    [Fact]
    public void SavedAccountsLoadBackAndRemovedOnesAreGone() {
      TestProfile.Use();
      var xtream = new Account { Name = "b/x", Address = "http://host:8080", Username = "u", Password = "p" };
      var portal = new Account { Name = "a", Address = "http://portal", Mac = "00:1A:79:00:00:01" };
      AccountService.Save( xtream );
      AccountService.Save( portal );
      xtream.Password = "q";
      // Saving xtream again after its password changed must replace the stored copy, so only two
      // accounts come back. Its name holds a slash and must still load back unchanged.
      AccountService.Save( xtream );

      var loaded = AccountService.GetAccounts();
      Assert.Equal( new[] { "a", "b/x" }, loaded.Select( a => a.Name ) );
      Assert.Equal( "00:1A:79:00:00:01", loaded[0].Mac );
      Assert.Null( loaded[0].Username );
      Assert.Equal( new[] { "http://host:8080", "u", "q" }, new[] { loaded[1].Address, loaded[1].Username, loaded[1].Password } );

      AccountService.Remove( portal );
      Assert.DoesNotContain( AccountService.GetAccounts(), a => a.Name == "a" );
    }
  }
}
