namespace belreren.M3U.Xtream.Entities {
	/// <summary>
	/// One live or video stream of an Xtream account (player_api.php get_live_streams,
	/// get_vod_streams).
	/// </summary>
	public class XtreamStream {
		public string name;

		public string stream_type;

		public int stream_id;

		public string stream_icon;

		public string category_id;

		public string container_extension;
	}
}
