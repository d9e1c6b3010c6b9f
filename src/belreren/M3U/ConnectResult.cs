using System.Collections;
using System.Collections.Generic;
using belreren.M3U.Models;

namespace belreren.M3U {
	/// <summary>
	/// What a connect or list request returns: the entries, the categories to choose from (Xtream:
	/// XtreamCategory and XtreamSeries items; portal: MagCategory items) and the name of the source.
	/// A failed request gives no entries, never null lists.
	/// </summary>
	public class ConnectResult {
		private readonly List<M3UEntry> entries;

		private readonly IList categories;

		private readonly string sourceName;

		public ConnectResult(List<M3UEntry> entries, IList categories, string sourceName) {
			this.entries = entries ?? new List<M3UEntry>();
			this.categories = categories ?? new ArrayList();
			this.sourceName = sourceName ?? string.Empty;
		}

		public List<M3UEntry> GetEntries() {
			return entries;
		}

		public IList GetCategories() {
			return categories;
		}

		public string GetSourceName() {
			return sourceName;
		}
	}
}
