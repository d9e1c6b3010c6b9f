// Stand-in for the mpv player (libmpv). mpv is the renderer and is not rebuilt here: this class
// decodes and shows nothing. It keeps the state the player page sets and reads (properties,
// subtitles, tracks, recording) and raises the player's events in the order mpv would: Load
// raises MediaLoaded then MediaTracksChanged, Pause/Resume raise MediaPaused/MediaResumed, Stop
// raises MediaUnloaded.
using System;
using System.Collections.Generic;
using System.IO;

namespace libmpv
{
	/// <summary>
	/// The player's property interface. Values are kept by name and read back unchanged.
	/// </summary>
	public sealed class Api
	{
		private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

		public void SetPropertyString(string name, string value)
		{
			this.properties[name] = value;
		}
	}
}

namespace libmpv.Player.Keepopen
{
	/// <summary>
	/// Whether the player keeps the last frame open when a file ends.
	/// </summary>
	public enum KeepOpen
	{
		No,
		Yes,
		Always
	}
}

namespace libmpv.Player
{
	public sealed class MpvErrorEventArgs : EventArgs
	{
		public MpvErrorEventArgs(string text)
		{
			this.Text = text;
		}

		public string Text { get; }
	}

	public sealed class MpvPlayer
	{
		private const string VideoKey = "Video";
		private const string AudioKey = "Audio";
		private const string SubtitleKey = "Subtitle";

		private readonly string libraryPath;
		private string configPath;
		private string userAgent;
		private string mediaUrl;
		private string mediaTitle;
		private bool isPaused;
		private bool isInfoShown;
		private string snapshotPath;
		private string recordingPath;

		/// <summary>
		/// Keeps the library path; a missing file makes every Load fail with MediaError.
		/// </summary>
		public MpvPlayer(string libPath)
		{
			this.libraryPath = libPath;
		}

		public event EventHandler MediaPaused;
		public event EventHandler MediaResumed;
		public event EventHandler MediaLoaded;
		public event EventHandler MediaFinished;
		public event EventHandler MediaUnloaded;
		public event EventHandler MediaTracksChanged;
		public event EventHandler<MpvErrorEventArgs> MediaError;

		public Api Api { get; } = new Api();
		public bool Loop { get; set; }
		public int Volume { get; set; }
		public bool AutoPlay { get; set; }
		public Keepopen.KeepOpen KeepOpen { get; set; }
		public int LoopTimeOut { get; set; }
		public string HeaderFields { get; set; }
		public string Referrer { get; set; }
		public long NetworkTimeout { get; set; }
		public long Contrast { get; set; }
		public long Brightness { get; set; }
		public long Saturation { get; set; }
		public long Hue { get; set; }
		public int SubFontSize { get; set; } = 55;
		public int SubPos { get; set; } = 100;
		public double SubDelay { get; set; }
		public bool IsMediaLoaded { get; private set; }

		/// <summary>
		/// Seconds; the stand-in decodes nothing, so a loaded file has no known length.
		/// </summary>
		public double Duration { get; private set; }

		/// <summary>
		/// A seek is kept within 0 and the duration when the duration is known.
		/// </summary>
		public double Position
		{
			get => this.positionValue;
			set => this.positionValue = this.Duration > 0.0 ? Math.Max(0.0, Math.Min(value, this.Duration)) : Math.Max(0.0, value);
		}

		private double positionValue;

		/// <summary>
		/// Steps through the added subtitles: +1 selects the next, -1 the previous.
		/// </summary>
		public int SubSeek
		{
			set
			{
				List<string> ids = new List<string>(this.TrackList[SubtitleKey].Values);
				if (ids.Count > 0)
				{
					int index = ids.IndexOf(this.subtitleTrackId);
					this.subtitleTrackId = ids[((index + value) % ids.Count + ids.Count) % ids.Count];
				}
			}
		}

		/// <summary>
		/// Tracks by kind ("Video", "Audio", "Subtitle"), each mapping a display name to a track id.
		/// </summary>
		public Dictionary<string, Dictionary<string, string>> TrackList { get; } = new Dictionary<string, Dictionary<string, string>>
		{
			{ VideoKey, new Dictionary<string, string>() },
			{ AudioKey, new Dictionary<string, string>() },
			{ SubtitleKey, new Dictionary<string, string>() }
		};

		private string videoTrackId;
		private string audioTrackId;
		private string subtitleTrackId;

		/// <summary>
		/// Reads the current track id; a track is chosen by its display name or its id.
		/// </summary>
		public string VideoTrack
		{
			get => this.videoTrackId;
			set => this.videoTrackId = this.FindTrack(VideoKey, value);
		}

		public string AudioTrack
		{
			get => this.audioTrackId;
			set => this.audioTrackId = this.FindTrack(AudioKey, value);
		}

		public string SubtitleTrack
		{
			get => this.subtitleTrackId;
			set => this.subtitleTrackId = this.FindTrack(SubtitleKey, value);
		}

		public bool IsAddedSub => this.TrackList[SubtitleKey].Count > 0;

		public void LoadConfig(string path)
		{
			this.configPath = File.Exists(path) ? path : null;
		}

		public void SetUserAgent(string userAgent)
		{
			this.userAgent = userAgent;
		}

		/// <summary>
		/// Replaces any loaded media. Raises MediaLoaded then MediaTracksChanged; raises MediaError
		/// with the address instead when it is not an absolute address, names a missing local file,
		/// or the library file is missing.
		/// </summary>
		public void Load(string url, string title, bool force)
		{
			if (this.IsMediaLoaded)
			{
				this.Stop();
			}
			if (!File.Exists(this.libraryPath) || !Uri.TryCreate(url, UriKind.Absolute, out Uri address) || (address.IsFile && !File.Exists(address.LocalPath)))
			{
				this.MediaError?.Invoke(this, new MpvErrorEventArgs(url));
				return;
			}
			this.mediaUrl = url;
			this.mediaTitle = title;
			this.Duration = 0.0;
			this.positionValue = 0.0;
			this.isPaused = !this.AutoPlay;
			this.IsMediaLoaded = true;
			this.MediaLoaded?.Invoke(this, EventArgs.Empty);
			this.MediaTracksChanged?.Invoke(this, EventArgs.Empty);
		}

		public void Pause()
		{
			if (this.IsMediaLoaded && !this.isPaused)
			{
				this.isPaused = true;
				this.MediaPaused?.Invoke(this, EventArgs.Empty);
			}
		}

		public void Resume()
		{
			if (this.IsMediaLoaded && this.isPaused)
			{
				this.isPaused = false;
				this.MediaResumed?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Unloads the media, ends any recording and drops the added subtitles, then raises
		/// MediaUnloaded.
		/// </summary>
		public void Stop()
		{
			if (!this.IsMediaLoaded)
			{
				return;
			}
			this.StopRecording();
			this.RemoveSubtitle();
			this.IsMediaLoaded = false;
			this.isPaused = false;
			this.mediaUrl = null;
			this.mediaTitle = null;
			this.positionValue = 0.0;
			this.MediaUnloaded?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Adds a subtitle file as a track named after the file and selects it.
		/// </summary>
		public void AddSubtitle(string path)
		{
			Dictionary<string, string> subtitles = this.TrackList[SubtitleKey];
			string id = (subtitles.Count + 1).ToString();
			subtitles[Path.GetFileName(path)] = id;
			this.subtitleTrackId = id;
			this.MediaTracksChanged?.Invoke(this, EventArgs.Empty);
		}

		public void RemoveSubtitle()
		{
			this.TrackList[SubtitleKey].Clear();
			this.subtitleTrackId = null;
			this.SubDelay = 0.0;
		}

		/// <summary>
		/// Toggles mpv's info screen over the video.
		/// </summary>
		public void ShowInfo()
		{
			this.isInfoShown = !this.isInfoShown;
		}

		/// <summary>
		/// Keeps the path mpv would write the current picture to; with no decoded picture no file is
		/// written.
		/// </summary>
		public void TakeSnapshot(string path)
		{
			this.snapshotPath = path;
		}

		/// <summary>
		/// Keeps the path mpv would dump the received stream to until StopRecording; the stand-in
		/// receives nothing, so no file is written.
		/// </summary>
		public void StartRecording(string path)
		{
			this.recordingPath = path;
		}

		public void StopRecording()
		{
			this.recordingPath = null;
		}

		private string FindTrack(string kind, string nameOrId)
		{
			return this.TrackList[kind].TryGetValue(nameOrId ?? string.Empty, out string id) ? id : nameOrId;
		}
	}
}
