using System.Collections.Generic;

namespace belreren.M3U.Xtream {
	/// <summary>
	/// File extensions by kind, upper case with their dot, as the drop handler compares them.
	/// </summary>
	public static class FileExtensions {
		/// <summary>
		/// The picture formats that WPF decodes.
		/// </summary>
		public static readonly IEnumerable<string> Images = new[] { ".BMP", ".GIF", ".ICO", ".JPG", ".JPEG", ".PNG", ".TIF", ".TIFF" };
	}
}
