/*
 * Collects a recording start and end, each as a date, an hour, a minute and an enabled flag, and
 * hands them to a parent element through bubbling routed events. The values live in private
 * fields: the dates follow the date pickers as they change, while hours, minutes and flags are
 * copied from the controls only in the OK handler, just before OkRecClick is raised. A parent
 * should therefore read the getters from its OkRecClick handler.
 */
namespace App.Player {
	public sealed partial class RecordingDialog : System.Windows.Controls.UserControl {
		/// <summary>
		/// Cached values behind the getters. The hour, minute and flag fields stay 0 or false until
		/// the first OK click, because neither the constructor nor ResetToNow assigns them.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private System.DateTime startDate;
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private System.DateTime endDate;
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private int startHour;
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private int startMinute;
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private int endHour;
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private int endMinute;
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private bool endEnabled;
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private bool startEnabled;
		/// <summary>
		/// Opens on the current moment: at 14:05, for example, start and end both show today at
		/// 14:05 and start is checked. Unlike ResetToNow, the constructor does not set the end
		/// check box.
		/// </summary>
		public RecordingDialog() {
			InitializeComponent();
			System.DateTime d = System.DateTime.Now;
			startEnabledBox.IsChecked = new System.Nullable<bool>(true);
			startDatePicker.SelectedDate = new System.Nullable<System.DateTime>(d);
			endDatePicker.SelectedDate = new System.Nullable<System.DateTime>(d);
			SetStartDate(d);
			SetEndDate(d);
			startHourBox.Value = new System.Nullable<double>((double)d.Hour);
			startMinuteBox.Value = new System.Nullable<double>((double)d.Minute);
			endHourBox.Value = new System.Nullable<double>((double)d.Hour);
			endMinuteBox.Value = new System.Nullable<double>((double)d.Minute);
		}
		/// <summary>
		/// Both events bubble, so an ancestor element can subscribe to them without a reference to
		/// this dialog.
		/// </summary>
		public static readonly System.Windows.RoutedEvent CancelRecClickEvent = System.Windows.EventManager.RegisterRoutedEvent(StringResolver.Lookup(-465985611), System.Windows.RoutingStrategy.Bubble, typeof(System.Windows.RoutedEventHandler), typeof(RecordingDialog));
		public static readonly System.Windows.RoutedEvent OkRecClickEvent = System.Windows.EventManager.RegisterRoutedEvent(StringResolver.Lookup(-465985640), System.Windows.RoutingStrategy.Bubble, typeof(System.Windows.RoutedEventHandler), typeof(RecordingDialog));
		/// <summary>
		/// Returns the controls to the opening state so the dialog can be reused, and also unchecks
		/// end. Apart from the dates, the cached fields keep the values from the last OK click.
		/// </summary>
		public void ResetToNow() {
			System.DateTime d = System.DateTime.Now;
			startEnabledBox.IsChecked = new System.Nullable<bool>(true);
			endEnabledBox.IsChecked = new System.Nullable<bool>(false);
			startDatePicker.SelectedDate = new System.Nullable<System.DateTime>(d);
			endDatePicker.SelectedDate = new System.Nullable<System.DateTime>(d);
			SetStartDate(d);
			SetEndDate(d);
			startHourBox.Value = new System.Nullable<double>((double)d.Hour);
			startMinuteBox.Value = new System.Nullable<double>((double)d.Minute);
			endHourBox.Value = new System.Nullable<double>((double)d.Hour);
			endMinuteBox.Value = new System.Nullable<double>((double)d.Minute);
		}
		/// <summary>
		/// The setters change only the fields, not the controls. On the next OK click, each control
		/// that has a value overwrites the value set here.
		/// </summary>
		public System.DateTime GetStartDate() => startDate;
		public void SetStartDate(System.DateTime d) => startDate = d;
		public System.DateTime GetEndDate() => endDate;
		public void SetEndDate(System.DateTime d) => endDate = d;
		public int GetStartHour() => startHour;
		public void SetStartHour(int d) => startHour = d;
		public int GetStartMinute() => startMinute;
		public void SetStartMinute(int d) => startMinute = d;
		public int GetEndHour() => endHour;
		public void SetEndHour(int d) => endHour = d;
		public int GetEndMinute() => endMinute;
		public void SetEndMinute(int d) => endMinute = d;
		public bool IsEndEnabled() => endEnabled;
		public void SetEndEnabled(bool d) => endEnabled = d;
		public bool IsStartEnabled() => startEnabled;
		public void SetStartEnabled(bool d) => startEnabled = d;
		public event System.Windows.RoutedEventHandler CancelRecClick {
			add {
				this.AddHandler(CancelRecClickEvent, (System.Delegate)value);
			}
			remove {
				this.RemoveHandler(CancelRecClickEvent, (System.Delegate)value);
			}
		}
		public event System.Windows.RoutedEventHandler OkRecClick {
			add {
				this.AddHandler(OkRecClickEvent, (System.Delegate)value);
			}
			remove {
				this.RemoveHandler(OkRecClickEvent, (System.Delegate)value);
			}
		}
		/// <summary>
		/// Copies each control into its field, then raises OkRecClick. A control with no value,
		/// such as an empty number box or a cleared picker, is skipped, and its field keeps its
		/// previous value.
		/// </summary>
		private void OkButtonClick(object d, System.Windows.RoutedEventArgs e) {
			if (startHourBox.Value.HasValue) {
				// The cast truncates, so a box value of 14.7 stores 14.
				SetStartHour((int)startHourBox.Value.Value);
			}
			if (startMinuteBox.Value.HasValue) {
				SetStartMinute((int)startMinuteBox.Value.Value);
			}
			if (endHourBox.Value.HasValue) {
				SetEndHour((int)endHourBox.Value.Value);
			}
			if (endMinuteBox.Value.HasValue) {
				SetEndMinute((int)endMinuteBox.Value.Value);
			}
			if (startEnabledBox.IsChecked.HasValue) {
				SetStartEnabled(startEnabledBox.IsChecked.Value);
			}
			if (endEnabledBox.IsChecked.HasValue) {
				SetEndEnabled(endEnabledBox.IsChecked.Value);
			}
			if (startDatePicker.SelectedDate.HasValue) {
				SetStartDate(startDatePicker.SelectedDate.Value);
			}
			if (endDatePicker.SelectedDate.HasValue) {
				SetEndDate(endDatePicker.SelectedDate.Value);
			}
			// Raised only after every field is updated, so handlers read the fresh values.
			this.RaiseEvent(new System.Windows.RoutedEventArgs(OkRecClickEvent, (object)this));
		}
		private void CancelButtonClick(object d, System.Windows.RoutedEventArgs e) {
			this.RaiseEvent(new System.Windows.RoutedEventArgs(CancelRecClickEvent, (object)this));
		}
		/// <summary>
		/// Keeps startDate in step with the picker, so GetStartDate is current even before OK.
		/// Clearing the picker leaves the last date in place. EndDateChanged does the same for
		/// endDate.
		/// </summary>
		private void StartDateChanged(object d, System.Windows.Controls.SelectionChangedEventArgs e) {
			if (startDatePicker.SelectedDate.HasValue) {
				SetStartDate(startDatePicker.SelectedDate.Value);
			}
		}
		private void EndDateChanged(object d, System.Windows.Controls.SelectionChangedEventArgs e) {
			if (endDatePicker.SelectedDate.HasValue) {
				SetEndDate(endDatePicker.SelectedDate.Value);
			}
		}
	}
}
