namespace belreren.M3U.Xtream.Entities {
	/// <summary>
	/// One guide item of a channel (portal itv get_short_epg); Xtream listings are copied into it
	/// for display.
	/// </summary>
	public class MagEpgItem {
		public string name;

		public string descr;

		public string t_time;

		public string t_time_to;

		public long start_timestamp;

		public long stop_timestamp;
	}
}
