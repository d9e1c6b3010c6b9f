namespace App.Player
{
	using System.Windows.Controls;

	/// <summary>
	/// The playing entry's logo with the play time and the current programme. The player page
	/// shows one over the video and one in its mini bar, and sets LogoImage on each play.
	/// </summary>
	public sealed partial class InfoOverlay : UserControl
	{
		public InfoOverlay()
		{
			this.InitializeComponent();
		}
	}
}
