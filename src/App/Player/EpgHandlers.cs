namespace App.Player
{
	using System;

	/// <summary>
	/// The end time of the scheduled recording, kept from the recording dialog's OK until the
	/// recording stops or the schedule is dropped.
	/// </summary>
	public static class EpgHandlers
	{
		private static DateTime? recordingDate;

		public static void SetRecordingDate(DateTime date)
		{
			// A later call replaces the kept end, so only one end is kept at a time.
			recordingDate = date;
		}

		/// <summary>
		/// The scheduled end, or null when none is kept; the status line shows it while recording.
		/// </summary>
		public static DateTime? GetCurrentEpgListing() => recordingDate;

		public static void ResetRecordingDate()
		{
			recordingDate = null;
		}
	}
}
