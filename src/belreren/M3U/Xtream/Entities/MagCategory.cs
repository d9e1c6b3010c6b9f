namespace belreren.M3U.Xtream.Entities {
	/// <summary>
	/// One category of a portal (vod get_categories).
	/// </summary>
	public class MagCategory {
		public string id;

		public string title;

		public string alias;
	}
}
