using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using belreren.Classes;
using libmpv.Extensions;
using libmpv.Json;

namespace App.Player {

	/// <summary>
	/// Keeps the saved accounts: one JSON file per account, named after the account, in a folder
	/// inside the settings folder.
	/// </summary>
	public static class AccountService
	{
		/// <summary>
		/// Saves one account, replacing the saved account of the same name.
		/// </summary>
		public static void Save(Account account)
		{
			// CreateDirectory does nothing when the folder already exists, so every save can call
			// it.
			Directory.CreateDirectory(GetFolder());
			// WriteAllText replaces an existing file, which is how a save of the same name
			// overwrites the old account.
			File.WriteAllText(GetPath(account), JsonWriter.ToJson(account), StringExtensions.UTF8);
		}

		/// <summary>
		/// Every saved account, ordered by name; an empty list when none is saved.
		/// </summary>
		public static List<Account> GetAccounts()
		{
			string folder = GetFolder();
			if (!Directory.Exists(folder))
			{
				return new List<Account>();
			}
			// Names are compared ignoring case in the current culture. If one file fails to read
			// or parse, the whole call throws and no list is returned.
			return Directory.GetFiles(folder, "*.json").Select(path => JsonParser.FromJson<Account>(File.ReadAllText(path, StringExtensions.UTF8))).OrderBy(account => account.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
		}

		/// <summary>
		/// Deletes the saved account of the account's name, if there is one.
		/// </summary>
		public static void Remove(Account account)
		{
			string path = GetPath(account);
			if (File.Exists(path))
			{
				File.Delete(path);
			}
		}

		private static string GetFolder()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringResolver.Lookup(-465992302), "Accounts");
		}

		/// <summary>
		/// Characters that a file name cannot hold become '_'.
		/// </summary>
		private static string GetPath(Account account)
		{
			string name = account.Name ?? string.Empty;
			foreach (char c in Path.GetInvalidFileNameChars())
			{
				// Different names can map to one file. For example, "a/b" and "a:b" both become
				// "a_b.json".
				name = name.Replace(c, '_');
			}
			return Path.Combine(GetFolder(), name + ".json");
		}
	}
}
