namespace belreren.M3U.Xtream.Entities {
	/// <summary>
	/// The reply of player_api.php without an action.
	/// </summary>
	public class MagPlayerApi {
		public MagUserInfo user_info;
	}
}
