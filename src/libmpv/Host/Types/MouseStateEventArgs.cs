using System;
using System.Windows;

namespace libmpv.Host.Types
{
	/// <summary>
	/// A mouse event on the video surface. Location is in the surface's own coordinates; Delta is
	/// the wheel step (positive away from the user) and 0 for other events.
	/// </summary>
	public sealed class MouseStateEventArgs : EventArgs
	{
		public MouseStateEventArgs(MouseInput button, int clickCount, Point location, int delta)
		{
			this.Button = button;
			this.ClickCount = clickCount;
			this.Location = location;
			this.Delta = delta;
		}

		public MouseInput Button { get; }

		public int ClickCount { get; }

		public Point Location { get; }

		public int Delta { get; }
	}
}
