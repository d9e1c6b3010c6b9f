using System.Collections.Generic;

namespace belreren.M3U.Xtream.Entities {
	/// <summary>
	/// One guide listing of an Xtream stream (player_api.php get_short_epg). The server sends title
	/// and description in Base64; the client decodes them.
	/// </summary>
	public class XtreamEpgListings {
		public string title;

		public string description;

		public string start;

		public string end;

		public long start_timestamp;

		public long stop_timestamp;
	}

	/// <summary>
	/// The reply of player_api.php get_short_epg.
	/// </summary>
	public class XtreamEpg {
		public List<XtreamEpgListings> epg_listings;
	}
}
