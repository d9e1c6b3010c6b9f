/*
 * A user control whose only logic turns a click handler into a bubbling routed event,
 * CancelKeyboardClick, that ancestor elements can handle without holding a reference to this
 * control.
 */
namespace App.Player {
	public sealed partial class KeyboardPrompt : System.Windows.Controls.UserControl {
		public KeyboardPrompt() {
			InitializeComponent();
		}
		public static readonly System.Windows.RoutedEvent CancelKeyboardClickEvent = System.Windows.EventManager.RegisterRoutedEvent(StringResolver.Lookup(-465992053), System.Windows.RoutingStrategy.Bubble, typeof(System.Windows.RoutedEventHandler), typeof(KeyboardPrompt));
		public event System.Windows.RoutedEventHandler CancelKeyboardClick {
			add {
				this.AddHandler(CancelKeyboardClickEvent, (System.Delegate)value);
			}
			remove {
				this.RemoveHandler(CancelKeyboardClickEvent, (System.Delegate)value);
			}
		}
		private void CancelButtonClick(object d, System.Windows.RoutedEventArgs e) {
			// The event is raised with this control as its source and bubbles up the element tree
			// from here.
			this.RaiseEvent(new System.Windows.RoutedEventArgs(CancelKeyboardClickEvent, (object)this));
		}
	}
}
