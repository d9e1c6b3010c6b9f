/*
 * Loads, repairs and saves the application's settings as a UTF-8 JSON file in a folder under the
 * user's roaming application data. SettingsItem is the shape that gets serialized. SettingsMng
 * resolves the folder and file path on construction, and LoadConfig must run before Instance is
 * read, since Instance stays null until then. LoadConfig either parses the file and resets missing
 * or out-of-range values, or falls back to a full set of defaults and writes them out through
 * SaveConfig, which rewrites the whole file from Instance.
 */
namespace belreren.Config {
	/// <summary>
	/// Each attribute carries a default written as a string. The fallback object in LoadConfig sets
	/// its defaults separately in code, so changing a default in one place does not change it in
	/// the other.
	/// </summary>
	public class SettingsItem {
		[libmpv.Json.JsonDefaultValueAttribute("Dark")]
		public string Theme {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("750.0")]
		public double Width {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("450.0")]
		public double Height {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("false")]
		public bool IsMaximized {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("false")]
		public bool UpdateOnStartup {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("true")]
		public bool AutoUpdate {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("0")]
		public int SortType {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("200.0")]
		public double AccountSize {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("false")]
		public bool AccountView {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("false")]
		public bool IsLogo {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("30.0")]
		public double LogoSize {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("true")]
		public bool IsOsd {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("true")]
		public bool AutohidePlaylist {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("50.0")]
		public double Volume {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("0.0")]
		public double Contrast {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("0.0")]
		public double Brightness {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("0.0")]
		public double Saturation {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("0.0")]
		public double Hue {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("false")]
		public bool Repeat {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("250.0")]
		public double PlaylistWidth {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("Lavf/57.83.100")]
		public string PlayerUserAgent {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("Mozilla/5.0 (QtEmbedded; U; Linux; C) AppleWebKit/533.3 (KHTML, like Gecko) MAG200 stbapp ver: 2 rev: 250 Safari/533.3")]
		public string StbUserAgent {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("")]
		public string HeaderFields {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("")]
		public string Referrer {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("Europe/Berlin")]
		public string Timezone {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("MAG254")]
		public string StbModel {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("")]
		public string SerialNumber {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("60")]
		public int NetworkTimeout {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("")]
		public string RecordingLocation {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("")]
		public string SnapshotsLocation {
			get;
			set;
		}
		[libmpv.Json.JsonDefaultValueAttribute("")]
		public string Pin {
			get;
			set;
		}
	}
	public class SettingsMng {
		/// <summary>
		/// Creates the settings folder up front so later reads and saves have a place to go.
		/// FilePath is only computed here; the file itself is not touched.
		/// </summary>
		public SettingsMng() {
			RoamingDir = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), StringResolver.Lookup(-465992302));
			if (!System.IO.Directory.Exists(RoamingDir)) {
				System.IO.Directory.CreateDirectory(RoamingDir);
			}
			FilePath = System.IO.Path.Combine(RoamingDir, StringResolver.Lookup(-465992345));
		}
		public SettingsItem Instance {
			get;
			private set;
		}
		public string RoamingDir {
			get;
			private set;
		}
		public string FilePath {
			get;
			private set;
		}
		/// <summary>
		/// Any exception while reading, parsing or repairing is swallowed. Execution then falls
		/// through to the defaults below, which are saved over the file that could not be used.
		/// </summary>
		public void LoadConfig() {
			if (System.IO.File.Exists(FilePath)) {
				try {
					// This stream is not in its own using block; disposing the StreamReader closes
					// it.
					System.IO.FileStream e = new System.IO.FileStream(FilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read, 4096, System.IO.FileOptions.None);
					string o;
					using (System.IO.StreamReader @as = new System.IO.StreamReader((System.IO.Stream)e, libmpv.Extensions.StringExtensions.UTF8, true, 4096)) {
						o = @as.ReadToEnd();
					}
					// On empty text Instance is not assigned. On a first call it is still null, so
					// the defaults branch runs; on a repeated call the previous Instance is
					// repaired and kept instead.
					if (libmpv.Extensions.StringExtensions.Any(o)) {
						Instance = libmpv.Json.JsonParser.FromJson<SettingsItem>(o);
					}
					if (Instance != null) {
						if (libmpv.Extensions.StringExtensions.IsNullOrEmpty(Instance.Theme)) {
							Instance.Theme = StringResolver.Lookup(-465992331);
						}
						// Volume must lie in (0, 100]: 0 or 150 becomes 50, while 100 is kept.
						if (Instance.Volume <= 0d || Instance.Volume > 100d) {
							Instance.Volume = 50d;
						}
						// Sizes below 100 reset to 200; exactly 100 is accepted.
						if (Instance.AccountSize < 100d) {
							Instance.AccountSize = 200d;
						}
						// A zero or negative timeout, such as -5, falls back to 60.
						if (!(Instance.NetworkTimeout > 0)) {
							Instance.NetworkTimeout = 60;
						}
						// Each picture adjustment must lie within [-100, 100]: -100 is kept, while
						// -101 resets to 0.
						if (Instance.Contrast < -100d || Instance.Contrast > 100d) {
							Instance.Contrast = 0d;
						}
						if (Instance.Brightness < -100d || Instance.Brightness > 100d) {
							Instance.Brightness = 0d;
						}
						if (Instance.Saturation < -100d || Instance.Saturation > 100d) {
							Instance.Saturation = 0d;
						}
						if (Instance.Hue < -100d || Instance.Hue > 100d) {
							Instance.Hue = 0d;
						}
						// The bound is inclusive here: a width of exactly 150 resets to 250, while
						// 151 is kept.
						if (Instance.PlaylistWidth <= 150d) {
							Instance.PlaylistWidth = 250d;
						}
						// For Pin and SerialNumber only null is replaced, and an empty string is
						// kept as stored. Theme, Timezone and StbModel, by contrast, reset when
						// empty too.
						if ((object)Instance.Pin == null) {
							Instance.Pin = string.Empty;
						}
						if (libmpv.Extensions.StringExtensions.IsNullOrEmpty(Instance.Timezone)) {
							Instance.Timezone = StringResolver.Lookup(-465992382);
						}
						if (libmpv.Extensions.StringExtensions.IsNullOrEmpty(Instance.StbModel)) {
							Instance.StbModel = StringResolver.Lookup(-465992362);
						}
						if ((object)Instance.SerialNumber == null) {
							Instance.SerialNumber = string.Empty;
						}
						// An empty agent gets a resolved default. Otherwise two resolved
						// substrings are each replaced with the same resolved replacement.
						Instance.PlayerUserAgent = libmpv.Extensions.StringExtensions.IsNullOrEmpty(Instance.PlayerUserAgent) ? StringResolver.Lookup(-465992433) : Instance.PlayerUserAgent.Replace(StringResolver.Lookup(-465992415), StringResolver.Lookup(-465992392)).Replace(StringResolver.Lookup(-465992400), StringResolver.Lookup(-465992392));
						Instance.StbUserAgent = libmpv.Extensions.StringExtensions.IsNullOrEmpty(Instance.StbUserAgent) ? StringResolver.Lookup(-465992430) : Instance.StbUserAgent.Replace(StringResolver.Lookup(-465992415), StringResolver.Lookup(-465992392)).Replace(StringResolver.Lookup(-465992400), StringResolver.Lookup(-465992392));
						// An empty location becomes a folder under the user's documents directory.
						// A location that is set has one resolved substring replaced.
						if (libmpv.Extensions.StringExtensions.IsNullOrEmpty(Instance.RecordingLocation)) {
							Instance.RecordingLocation = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), StringResolver.Lookup(-465992302), StringResolver.Lookup(-465992547));
						} else {
							Instance.RecordingLocation = Instance.RecordingLocation.Replace(StringResolver.Lookup(-465992600), StringResolver.Lookup(-465992601));
						}
						if (libmpv.Extensions.StringExtensions.IsNullOrEmpty(Instance.SnapshotsLocation)) {
							Instance.SnapshotsLocation = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), StringResolver.Lookup(-465992302), StringResolver.Lookup(-465992577));
						} else {
							Instance.SnapshotsLocation = Instance.SnapshotsLocation.Replace(StringResolver.Lookup(-465992600), StringResolver.Lookup(-465992601));
						}
						// Width, Height, the boolean flags, SortType, LogoSize, HeaderFields and
						// Referrer are kept exactly as parsed, with no range checks.
						return;
					}
				} catch {
				}
			}
			// Reached when the file is missing, when parsing produced no object, or when anything
			// above threw.
			Instance = new SettingsItem() {
				Theme = StringResolver.Lookup(-465992331),
				Width = 750,
				Height = 450,
				IsMaximized = false,
				UpdateOnStartup = false,
				AutoUpdate = true,
				SortType = 0,
				AccountSize = 200,
				AccountView = false,
				IsLogo = false,
				LogoSize = 30,
				IsOsd = true,
				AutohidePlaylist = true,
				Volume = 50,
				Contrast = 0,
				Brightness = 0,
				Saturation = 0,
				Hue = 0,
				Repeat = false,
				PlaylistWidth = 250,
				PlayerUserAgent = StringResolver.Lookup(-465992433),
				StbUserAgent = StringResolver.Lookup(-465992430),
				HeaderFields = libmpv.Extensions.StringExtensions.Empty,
				Referrer = libmpv.Extensions.StringExtensions.Empty,
				Timezone = StringResolver.Lookup(-465992382),
				StbModel = StringResolver.Lookup(-465992362),
				SerialNumber = libmpv.Extensions.StringExtensions.Empty,
				NetworkTimeout = 60,
				RecordingLocation = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), StringResolver.Lookup(-465992302), StringResolver.Lookup(-465992547)),
				SnapshotsLocation = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), StringResolver.Lookup(-465992302), StringResolver.Lookup(-465992577)),
				Pin = libmpv.Extensions.StringExtensions.Empty
			};
			// Writes the defaults at once so the next start finds a readable file.
			SaveConfig();
		}
		/// <summary>
		/// Recreates the folder and file if they are missing, then truncates the file and rewrites
		/// it with Instance as JSON. If Instance is null, only an empty file is left, and on a
		/// first call LoadConfig treats that like a missing file.
		/// </summary>
		public void SaveConfig() {
			if (!System.IO.Directory.Exists(RoamingDir)) {
				System.IO.Directory.CreateDirectory(RoamingDir);
			}
			if (!System.IO.File.Exists(FilePath)) {
				using (System.IO.File.Create(FilePath)) {
				}
			}
			if (Instance != null) {
				// FileMode.Create truncates an existing file, so no trailing text from a longer
				// earlier save can remain.
				using (System.IO.FileStream by = new System.IO.FileStream(FilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read, 4096, System.IO.FileOptions.None)) {
					using (System.IO.StreamWriter @do = new System.IO.StreamWriter((System.IO.Stream)by, libmpv.Extensions.StringExtensions.UTF8, 4096, false)) {
						string id = libmpv.Json.JsonWriter.ToJson((object)Instance);
						@do.Write(id);
					}
				}
			}
		}
	}
}
