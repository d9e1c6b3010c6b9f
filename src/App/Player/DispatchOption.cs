namespace App.Player {

	/// <summary>
	/// The buttons of a PortalService prompt. The first member offers yes and no.
	/// </summary>
	public enum DispatchOption
	{
		YesNo
	}
}
