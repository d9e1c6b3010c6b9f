using System.Collections.Generic;

namespace belreren.M3U.Xtream.Entities {
	/// <summary>
	/// One episode in the reply of player_api.php get_series_info.
	/// </summary>
	public class XtreamEpisode {
		public string id;

		public int episode_num;

		public string title;

		public string container_extension;

		public int season;

		public XtreamEpisodeInfo info;
	}

	public class XtreamEpisodeInfo {
		public double duration_secs;

		public string plot;

		public string movie_image;
	}

	/// <summary>
	/// The reply of player_api.php get_series_info: the episodes by season number.
	/// </summary>
	public class XtreamSeriesInfo {
		public Dictionary<string, List<XtreamEpisode>> episodes;
	}
}
