namespace belreren.M3U.Xtream.Entities {
	/// <summary>
	/// The subscriber details of an account: the user_info of player_api.php, or the portal's
	/// account info. exp_date is a Unix time in text until the page formats it.
	/// </summary>
	public class MagUserInfo {
		public string status;

		public string exp_date;

		public string active_cons;

		public string max_connections;
	}
}
