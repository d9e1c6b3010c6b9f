using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using belreren.Classes;

namespace App.Player {

	/// <summary>
	/// The accounts page: lists the saved accounts, and adds, edits and removes them. The name is
	/// the account's key, so saving under a name replaces the account of that name.
	/// </summary>
	public sealed partial class LibraryPage : Page
	{
		private readonly List<Account> accounts;

		public LibraryPage(string versionText)
		{
			InitializeComponent();
			this.versionText.Text = versionText;
			accounts = AccountService.GetAccounts();
			// The list shows this very List, which raises no change events. Adds and removes here
			// need Items.Refresh to appear.
			accountsList.ItemsSource = accounts;
		}

		private void OnPageLoaded(object sender, RoutedEventArgs e)
		{
			SearchResult result = new SearchResult { HeaderText = "Accounts" };
			MainWindow2.ShowSearchResult(result);
		}

		/// <summary>
		/// The fields show the chosen account; with none chosen they are empty for a new one.
		/// </summary>
		private void OnAccountSelected(object sender, SelectionChangedEventArgs e)
		{
			Account account = accountsList.SelectedItem as Account;
			// With no item chosen, every field gets null and shows nothing.
			nameBox.Text = account?.Name;
			addressBox.Text = account?.Address;
			macBox.Text = account?.Mac;
			usernameBox.Text = account?.Username;
			passwordBox.Text = account?.Password;
		}

		private void OnNewClick(object sender, RoutedEventArgs e)
		{
			// Clearing the selection empties the fields through OnAccountSelected, ready for a new
			// account.
			accountsList.SelectedItem = null;
		}

		/// <summary>
		/// Stores the fields in the chosen account, or in a new one when none is chosen, then saves
		/// every account. A renamed account's old file is removed first. Without a name nothing is
		/// saved.
		/// </summary>
		private async void OnSaveClick(object sender, RoutedEventArgs e)
		{
			string name = GetText(nameBox);
			if (name == null)
			{
				return;
			}
			Account account = accountsList.SelectedItem as Account;
			if (account == null)
			{
				account = new Account();
				accounts.Add(account);
			}
			else if (account.Name != name)
			{
				// The old file goes before Name changes, because the file name comes from the
				// name.
				AccountService.Remove(account);
			}
			account.Name = name;
			account.Address = GetText(addressBox);
			account.Mac = GetText(macBox);
			account.Username = GetText(usernameBox);
			account.Password = GetText(passwordBox);
			// Any other account with this name, in any letter case, is dropped from the list, so
			// the list holds one account per name.
			accounts.RemoveAll(other => other != account && string.Equals(other.Name, account.Name, StringComparison.CurrentCultureIgnoreCase));
			accountsList.Items.Refresh();
			accountsList.SelectedItem = account;
			// This saves every account in the list, not only this one, and shows the progress page
			// while it does.
			await MainWindow2.RefreshAccountsAsync(accounts);
		}

		/// <summary>
		/// The box's text without surrounding spaces, or null when nothing is left, so that an
		/// empty field leaves the account's value unset.
		/// </summary>
		private static string GetText(TextBox box)
		{
			string text = box.Text.Trim();
			return text.Length == 0 ? null : text;
		}

		private void OnRemoveClick(object sender, RoutedEventArgs e)
		{
			Account account = accountsList.SelectedItem as Account;
			if (account == null)
			{
				return;
			}
			// The file goes first, then the list entry. Items.Refresh makes the removal visible.
			AccountService.Remove(account);
			accounts.Remove(account);
			accountsList.Items.Refresh();
		}
	}
}
