using System;
using System.Collections.Generic;
using System.Linq;
using belreren.M3U.Xtream.Entities;

namespace belreren.M3U.Models {
	/// <summary>
	/// A resolved portal stream: the link to play, the token the portal handed out with it, and the
	/// channel's guide.
	/// </summary>
	public class PlayEntry {
		public string Link {
			get;
			set;
		}
		public string Token {
			get;
			set;
		}
		public List<MagEpgItem> Epg {
			get;
			set;
		}

		/// <summary>
		/// The first guide item that matches, or null when there is none or no guide.
		/// </summary>
		public MagEpgItem EpgFirstOrDefault(Func<MagEpgItem, bool> predicate) {
			return Epg?.FirstOrDefault(predicate);
		}
	}
}
