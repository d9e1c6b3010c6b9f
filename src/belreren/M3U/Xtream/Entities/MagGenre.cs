namespace belreren.M3U.Xtream.Entities {
	/// <summary>
	/// One television genre of a portal (itv get_genres); a genre is the category of the channels.
	/// </summary>
	public class MagGenre : MagCategory {
		public int censored;
	}
}
