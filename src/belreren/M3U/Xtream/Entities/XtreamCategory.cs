namespace belreren.M3U.Xtream.Entities {
	/// <summary>
	/// One category of an Xtream account (player_api.php get_live_categories, get_vod_categories,
	/// get_series_categories).
	/// </summary>
	public class XtreamCategory {
		public int category_id;

		public string category_name;
	}
}
