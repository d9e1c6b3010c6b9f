using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace App.Player {

	/// <summary>
	/// The busy overlay page: turning arcs while work runs, and in contentPanel a cancel button
	/// that raises CancelClick. Hosts that cannot cancel collapse contentPanel.
	/// </summary>
	public partial class ArcsHost : Page
	{
		private bool isArcsActive;

		public event RoutedEventHandler CancelClick;

		public ArcsHost()
		{
			InitializeComponent();
			// The arcs turn from the start. A host stops them by setting IsArcsActive to false.
			IsArcsActive = true;
		}

		/// <summary>
		/// True turns the arcs, false stops them.
		/// </summary>
		public bool IsArcsActive
		{
			get { return isArcsActive; }
			set
			{
				isArcsActive = value;
				// Each call replaces any earlier animation, and null removes it. One full turn
				// takes one second.
				arcsRotation.BeginAnimation(RotateTransform.AngleProperty, value ? new DoubleAnimation(0.0, 360.0, TimeSpan.FromSeconds(1.0)) { RepeatBehavior = RepeatBehavior.Forever } : null);
			}
		}

		private void OnCancelButtonClick(object sender, RoutedEventArgs e)
		{
			CancelClick?.Invoke(this, e);
		}
	}
}
