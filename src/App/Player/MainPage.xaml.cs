using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using belreren.Classes;
using belreren.M3U.Xtream.Entities;

namespace App.Player {

	/// <summary>
	/// The home page: the saved accounts, filtered by the header's search box. Opening one shows
	/// it in a player page.
	/// </summary>
	public sealed partial class MainPage : Page
	{
		private readonly bool isStartup;

		private readonly List<Account> accounts;

		private readonly TextBlock matchCount = new TextBlock { Width = 60.0, VerticalAlignment = VerticalAlignment.Center };

		/// <summary>
		/// On the first show after start (isStartup), the first account is selected and the list
		/// has the keyboard focus, so Enter opens it.
		/// </summary>
		public MainPage(bool isStartup)
		{
			InitializeComponent();
			this.isStartup = isStartup;
			accounts = AccountService.GetAccounts();
			accountsList.ItemsSource = accounts;
			// The accounts are read once here. The page does not reload them while it is shown.
			emptyText.Visibility = accounts.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
		}

		private void OnPageLoaded(object sender, RoutedEventArgs e)
		{
			SearchResult result = new SearchResult
			{
				HeaderText = "Home",
				SearchHandler = OnSearchTextChanged,
				Suggestion = matchCount
			};
			MainWindow2.ShowSearchResult(result);
			if (isStartup && accounts.Count > 0)
			{
				accountsList.SelectedIndex = 0;
				accountsList.Focus();
			}
		}

		/// <summary>
		/// Shows only the accounts whose name holds the search text, ignoring case, and how many
		/// of all the accounts that is.
		/// </summary>
		private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
		{
			string text = ((TextBox)sender).Text;
			// An account without a name is matched as if its name were empty.
			accountsList.Items.Filter = item => (((Account)item).Name ?? string.Empty).IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0;
			// Items.Count is the filtered count and accounts.Count the total. For example, 2
			// matches out of 5 shows "2 / 5".
			matchCount.Text = accountsList.Items.Count + " / " + accounts.Count;
		}

		/// <summary>
		/// An Xtream account (one with a user name) or a portal account (one with a MAC address)
		/// gets its account details first; a playlist opens without them.
		/// </summary>
		private async void OnOpenClick(object sender, RoutedEventArgs e)
		{
			Account account = accountsList.SelectedItem as Account;
			if (account == null)
			{
				return;
			}
			MagUserInfo userInfo = null;
			// The user name is checked first, so an account with both a user name and a MAC is
			// treated as Xtream.
			if (!string.IsNullOrEmpty(account.Username))
			{
				// If this lookup throws, the handler ends and no player page is opened.
				userInfo = await PlaylistLoader.GetUserInfoAsync(ConnectApi.GetAccountUrl(account.Address, account.Username, account.Password), CancellationToken.None);
			}
			else if (!string.IsNullOrEmpty(account.Mac))
			{
				userInfo = await PlayEntryResolver.GetAccountInfoAsync(account.Address, account.Mac, CancellationToken.None);
			}
			// userInfo is still null here for a playlist account.
			MainWindow2.NavigateToPage(new PlayerPage(account, userInfo));
		}
	}
}
