/*
 * Checks SettingsMng against a settings file in the temporary profile. A missing file must be
 * created with defaults and saved values must read back. Out-of-range or empty values must be
 * repaired on load, absent keys must take defaults, and an unparseable file must be replaced by
 * defaults.
 */
using System.IO;
using belreren.Config;
using Xunit;

namespace App.Tests {
  public class SettingsTests {
    /// <summary>
    /// Use runs before the manager is made, so the profile is already redirected when FilePath is
    /// worked out. A null json deletes the file and any other text becomes its content before
    /// LoadConfig.
    /// </summary>
    private static SettingsMng Load( string json ) {
      TestProfile.Use();
      var settings = new SettingsMng();
      if( json == null ) File.Delete( settings.FilePath );
      else File.WriteAllText( settings.FilePath, json );
      settings.LoadConfig();
      return settings;
    }

    [Fact]
    public void MissingFileGivesDefaultsThatAreSavedAndReadBack() {
      SettingsMng first = Load( null );
      // LoadConfig is expected to write the defaults when no file is found.
      Assert.True( File.Exists( first.FilePath ) );
      first.Instance.Volume = 70;
      first.SaveConfig();

      // A fresh manager reads the same file, so finding 70 together with the untouched defaults
      // proves the save.
      var second = new SettingsMng();
      second.LoadConfig();
      Assert.Equal( 70, second.Instance.Volume );
      Assert.Equal( 750, second.Instance.Width );
      Assert.Equal( 450, second.Instance.Height );
      Assert.True( second.Instance.AutoUpdate );
      Assert.Equal( 60, second.Instance.NetworkTimeout );
    }

    [Fact]
    public void LoadConfigRepairsOutOfRangeValuesAndKeepsInRangeOnes() {
      // Each value is just out of range, null or empty, and is expected to be reset to a default
      // rather than clamped. For example, AccountSize 99 becomes 200, PlaylistWidth 150 becomes
      // 250, and Contrast 101 becomes 0.
      SettingsItem bad = Load( "{\"Volume\":0,\"AccountSize\":99,\"NetworkTimeout\":0,\"Contrast\":101,\"Brightness\":-101,\"Saturation\":200,\"Hue\":-200,\"PlaylistWidth\":150,\"Pin\":null,\"SerialNumber\":null,\"Timezone\":\"\",\"StbModel\":\"\",\"Theme\":\"\",\"PlayerUserAgent\":\"\",\"RecordingLocation\":\"\"}" ).Instance;
      Assert.Equal( 50, bad.Volume );
      Assert.Equal( 200, bad.AccountSize );
      Assert.Equal( 60, bad.NetworkTimeout );
      Assert.Equal( 0, bad.Contrast );
      Assert.Equal( 0, bad.Brightness );
      Assert.Equal( 0, bad.Saturation );
      Assert.Equal( 0, bad.Hue );
      Assert.Equal( 250, bad.PlaylistWidth );
      Assert.Equal( "", bad.Pin );
      Assert.Equal( "", bad.SerialNumber );
      // Empty strings must be replaced by non-empty defaults, and the recording folder must be
      // replaced by one inside the temporary profile.
      Assert.NotEmpty( bad.Timezone );
      Assert.NotEmpty( bad.StbModel );
      Assert.NotEmpty( bad.Theme );
      Assert.NotEmpty( bad.PlayerUserAgent );
      Assert.StartsWith( TestProfile.Root, bad.RecordingLocation );

      // Edge values are kept: Volume 100, AccountSize 100, Contrast -100 and PlaylistWidth 151.
      // Set against the case above, 100 and 151 lie inside their ranges while 99 and 150 do not.
      SettingsItem good = Load( "{\"Volume\":100,\"AccountSize\":100,\"NetworkTimeout\":5,\"Contrast\":-100,\"Brightness\":100,\"PlaylistWidth\":151,\"Pin\":\"\",\"SerialNumber\":\"\",\"Timezone\":\"UTC\"}" ).Instance;
      Assert.Equal( 100, good.Volume );
      Assert.Equal( 100, good.AccountSize );
      Assert.Equal( 5, good.NetworkTimeout );
      Assert.Equal( -100, good.Contrast );
      Assert.Equal( 100, good.Brightness );
      Assert.Equal( 151, good.PlaylistWidth );
      Assert.Equal( "", good.Pin );
      Assert.Equal( "UTC", good.Timezone );
    }

    [Fact]
    public void KeysMissingFromTheFileTakeTheirDefaultValues() {
      // Only Volume is in the file, so every other property checked comes from the defaults.
      SettingsItem item = Load( "{\"Volume\":40}" ).Instance;
      Assert.Equal( 40, item.Volume );
      Assert.Equal( 750, item.Width );
      Assert.Equal( 450, item.Height );
      Assert.Equal( 30, item.LogoSize );
      Assert.True( item.AutoUpdate );
      Assert.True( item.IsOsd );
      Assert.True( item.AutohidePlaylist );
      Assert.False( item.IsMaximized );
      Assert.Equal( "Dark", item.Theme );
      Assert.Equal( "Lavf/57.83.100", item.PlayerUserAgent );
    }

    [Fact]
    public void UnparseableFileFallsBackToDefaultsAndIsOverwritten() {
      // Broken JSON gives the defaults, volume 50 among them, and the file is rewritten so that a
      // later load parses.
      SettingsMng settings = Load( "{ not json" );
      Assert.Equal( 750, settings.Instance.Width );
      Assert.Equal( 50, settings.Instance.Volume );

      var reread = new SettingsMng();
      reread.LoadConfig();
      Assert.Equal( 750, reread.Instance.Width );
      Assert.NotEqual( "{ not json", File.ReadAllText( reread.FilePath ) );
    }
  }
}
