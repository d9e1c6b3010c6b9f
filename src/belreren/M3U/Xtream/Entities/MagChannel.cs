using System.Collections.Generic;

namespace belreren.M3U.Xtream.Entities {
	/// <summary>
	/// One channel, video or series of a portal list (itv get_all_channels, vod/series
	/// get_ordered_list).
	/// </summary>
	public class MagChannel {
		public string id;

		public string name;

		public string cmd;

		public string logo;

		public string screenshot_uri;

		public string description;

		public int use_http_tmp_link;

		public string tv_genre_id;

		public string category_id;
	}

	/// <summary>
	/// One page of a portal list.
	/// </summary>
	public class MagChannelPage {
		public int total_items;

		public int max_page_items;

		public List<MagChannel> data;
	}

	/// <summary>
	/// The envelope of every portal reply.
	/// </summary>
	public class MagResponse<T> {
		public T js;
	}
}
