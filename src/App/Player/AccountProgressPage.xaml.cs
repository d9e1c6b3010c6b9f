using System.Windows;
using System.Windows.Controls;

namespace App.Player {

	/// <summary>
	/// Shown while the accounts are saved: the share saved so far as a bar and as a percentage.
	/// </summary>
	public sealed partial class AccountProgressPage : Page
	{
		public AccountProgressPage(int total)
		{
			InitializeComponent();
			totalText.Text = "Saving " + total + " accounts";
		}
	}

	/// <summary>
	/// The progress page's bar (progress, 0 to 100) with the exact share in its tooltip
	/// (StatusLabelBar).
	/// </summary>
	public sealed class AccountProgressBar : Grid
	{
		/// <summary>
		/// Maximum 100 makes Value a percentage. The save loop sets it to counter / Count * 100, so
		/// 3 of 4 saved gives 75.
		/// </summary>
		public readonly ProgressBar progress = new ProgressBar { Height = 16.0, Maximum = 100.0 };

		public readonly ToolTip StatusLabelBar = new ToolTip();

		/// <summary>
		/// The brushes are resource references, so switching the app theme recolours the bar
		/// without rebuilding it.
		/// </summary>
		public AccountProgressBar()
		{
			progress.SetResourceReference(Control.ForegroundProperty, "AccentBrush");
			progress.SetResourceReference(Control.BackgroundProperty, "PanelBackgroundBrush");
			progress.SetResourceReference(Control.BorderBrushProperty, "BorderBrush");
			progress.ToolTip = StatusLabelBar;
			Children.Add(progress);
		}
	}
}
