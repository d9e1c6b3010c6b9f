using System;

namespace belreren.M3U.Xtream.Parser {
	/// <summary>
	/// Formats playback times.
	/// </summary>
	public static class FormatTimeHelper {
		/// <summary>
		/// Seconds as hours:minutes:seconds, two digits each (3725.4 gives 01:02:05). A negative or
		/// unknown time gives 00:00:00.
		/// </summary>
		public static string ConvertSecToTime(double seconds) {
			if (double.IsNaN(seconds) || double.IsInfinity(seconds) || seconds < 0) {
				seconds = 0;
			}
			long total = (long)seconds;
			return string.Format("{0:00}:{1:00}:{2:00}", total / 3600, total / 60 % 60, total % 60);
		}
	}
}
