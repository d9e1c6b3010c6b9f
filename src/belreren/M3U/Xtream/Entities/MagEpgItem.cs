namespace belreren.M3U.Xtream.Entities {
	/// <summary>
	/// One guide item of a channel (portal itv get_short_epg); Xtream listings are copied into it
	/// for display.
	/// </summary>
	public class MagEpgItem {
		public string name { get; set; }

		public string descr { get; set; }

		public string t_time { get; set; }

		public string t_time_to { get; set; }

		public long start_timestamp { get; set; }

		public long stop_timestamp { get; set; }
	}
}
