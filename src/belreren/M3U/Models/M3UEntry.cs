using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace belreren.M3U.Models {
	/// <summary>
	/// One playable entry of a list: a playlist line, an Xtream stream or episode, or a portal channel
	/// or video. Logo is loaded later and announces its change.
	/// </summary>
	public class M3UEntry : INotifyPropertyChanged {
		private BitmapImage logo;

		public M3UEntry(int number, string title, string url, string logoUrl, double duration) {
			Number = number;
			Title = title;
			Url = url;
			LogoUrl = logoUrl;
			Duration = duration;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The position in its list, counted from 1.
		/// </summary>
		public int Number {
			get;
			set;
		}
		public string Title {
			get;
			set;
		}
		/// <summary>
		/// The address to play. For an Xtream stream it is the stream id (live) or the container
		/// extension (video); for a portal entry it is the portal's command.
		/// </summary>
		public string Url {
			get;
			set;
		}
		public string LogoUrl {
			get;
			set;
		}
		/// <summary>
		/// Seconds; -1 when the source gives no length.
		/// </summary>
		public double Duration {
			get;
			set;
		}
		/// <summary>
		/// The source's id of the stream (tvg-id for a playlist line).
		/// </summary>
		public string Id {
			get;
			set;
		}
		public string Description {
			get;
			set;
		}
		/// <summary>
		/// The group or category the entry belongs to (group-title for a playlist line).
		/// </summary>
		public string Group {
			get;
			set;
		}
		public ConnectMode UrlType {
			get;
			set;
		}
		/// <summary>
		/// The Xtream path kind of the stream (live, movie or series).
		/// </summary>
		public string StreamType {
			get;
			set;
		}
		/// <summary>
		/// Non-zero when a portal channel needs a temporary link before it can be played.
		/// </summary>
		public int UseHttpTmpLink {
			get;
			set;
		}
		public BitmapImage Logo {
			get {
				return logo;
			}
			set {
				logo = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Logo)));
			}
		}
	}
}
