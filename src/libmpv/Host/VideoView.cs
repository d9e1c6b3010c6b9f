using libmpv.Host.Types;
using libmpv.Player;
using System;
using System.Windows;
using System.Windows.Forms.Integration;
using Forms = System.Windows.Forms;

namespace libmpv.Host
{
	/// <summary>
	/// The video surface: a WinForms panel hosted in WPF, whose window the player draws into. Its
	/// mouse input is passed on as VideoMouse* events, because a hosted WinForms window does not
	/// raise WPF mouse events.
	/// </summary>
	public sealed class VideoView : WindowsFormsHost
	{
		private readonly Forms.Panel surface;

		public VideoView()
		{
			this.surface = new Forms.Panel
			{
				Dock = Forms.DockStyle.Fill,
				BackColor = System.Drawing.Color.Black
			};
			this.surface.MouseDown += (sender, e) => this.VideoMouseDown?.Invoke(this, ToArgs(e));
			this.surface.MouseUp += (sender, e) => this.VideoMouseUp?.Invoke(this, ToArgs(e));
			this.surface.MouseMove += (sender, e) => this.VideoMouseMove?.Invoke(this, ToArgs(e));
			this.surface.MouseWheel += (sender, e) => this.VideoMouseWheel?.Invoke(this, ToArgs(e));
			this.surface.MouseLeave += (sender, e) => this.VideoMouseLeave?.Invoke(this, e);
			this.Child = this.surface;
		}

		public event EventHandler<MouseStateEventArgs> VideoMouseDown;

		public event EventHandler<MouseStateEventArgs> VideoMouseUp;

		public event EventHandler<MouseStateEventArgs> VideoMouseMove;

		public event EventHandler<MouseStateEventArgs> VideoMouseWheel;

		public event EventHandler VideoMouseLeave;

		/// <summary>
		/// The player drawing into this surface.
		/// </summary>
		public MpvPlayer Player { get; set; }

		public Forms.Cursor VideoCursor
		{
			get => this.surface.Cursor;
			set => this.surface.Cursor = value;
		}

		private static MouseStateEventArgs ToArgs(Forms.MouseEventArgs e)
		{
			MouseInput button = e.Button == Forms.MouseButtons.Left ? MouseInput.Left : e.Button == Forms.MouseButtons.Right ? MouseInput.Right : e.Button == Forms.MouseButtons.Middle ? MouseInput.Middle : MouseInput.None;
			return new MouseStateEventArgs(button, e.Clicks, new Point(e.X, e.Y), e.Delta);
		}
	}
}
