namespace belreren.M3U.Xtream.Entities {
	/// <summary>
	/// One series of an Xtream account (player_api.php get_series); its episodes come from
	/// get_series_info with series_id.
	/// </summary>
	public class XtreamSeries {
		public int series_id;

		public string name;
	}
}
