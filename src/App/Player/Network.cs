using System.Net.NetworkInformation;

namespace App.Player {

	/// <summary>
	/// Tells whether the computer has a network connection.
	/// </summary>
	public static class Network
	{
		/// <summary>
		/// True when any network interface is up and is not a loopback or tunnel interface.
		/// </summary>
		public static bool IsInternetAvailable()
		{
			// A true result only means an interface is up; a remote host may still be unreachable.
			return NetworkInterface.GetIsNetworkAvailable();
		}
	}
}
