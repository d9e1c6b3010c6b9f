namespace App.Player
{
    using libmpv;
    using libmpv.Extensions;
    using libmpv.VistaDialog;
    using belreren;
    using belreren.Themes;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Markup;
    using System.Windows.Navigation;

    public sealed partial class SettingsPage : Page, INotifyPropertyChanged, IComponentConnector
    {
        private bool isAutoUpdate;
        private bool isLogos;
        private bool isAutohidePlaylist;
        private bool isOsd;
        private string playerUserAgent;
        private string stbUserAgent;
        private string headerFields;
        private string timezone;
        private string recLocation;
        private string picturesLocation;
        private string referrer;
        private int networkTimeout;
        private double playlistWidth;
        private double logoSize;
        private ObservableCollection<string> magSource;
        private string magSelectedItem;
        private ObservableCollection<string> themeSource;
        private string themeSelectedItem;
        private string serialNumber;

        public SettingsPage()
        {
            this.isAutoUpdate = MainWindow2.AppSettings.Instance.AutoUpdate;
            this.isLogos = MainWindow2.AppSettings.Instance.IsLogo;
            this.isAutohidePlaylist = MainWindow2.AppSettings.Instance.AutohidePlaylist;
            this.isOsd = MainWindow2.AppSettings.Instance.IsOsd;
            this.playerUserAgent = MainWindow2.AppSettings.Instance.PlayerUserAgent;
            this.stbUserAgent = MainWindow2.AppSettings.Instance.StbUserAgent;
            this.headerFields = MainWindow2.AppSettings.Instance.HeaderFields;
            this.timezone = MainWindow2.AppSettings.Instance.Timezone;
            this.recLocation = MainWindow2.AppSettings.Instance.RecordingLocation;
            this.picturesLocation = MainWindow2.AppSettings.Instance.SnapshotsLocation;
            this.referrer = MainWindow2.AppSettings.Instance.Referrer;
            this.networkTimeout = MainWindow2.AppSettings.Instance.NetworkTimeout;
            this.playlistWidth = MainWindow2.AppSettings.Instance.PlaylistWidth;
            this.logoSize = MainWindow2.AppSettings.Instance.LogoSize;
            this.magSource = new ObservableCollection<string> { StringResolver.Lookup(-465979748), StringResolver.Lookup(-465979793), StringResolver.Lookup(-465979782), StringResolver.Lookup(-465979788), StringResolver.Lookup(-465992362), StringResolver.Lookup(-465979833), StringResolver.Lookup(-465979822), StringResolver.Lookup(-465979859), StringResolver.Lookup(-465979848), StringResolver.Lookup(-465979893), StringResolver.Lookup(-465979898), StringResolver.Lookup(-465979887), StringResolver.Lookup(-465980948), StringResolver.Lookup(-465980929), StringResolver.Lookup(-465980982), StringResolver.Lookup(-465980987), StringResolver.Lookup(-465980976), StringResolver.Lookup(-465981021), StringResolver.Lookup(-465980994) };
            this.magSelectedItem = MainWindow2.AppSettings.Instance.StbModel;
            this.themeSource = new ObservableCollection<string>() { StringResolver.Lookup(-465992331), StringResolver.Lookup(-465979120), StringResolver.Lookup(-465979165), StringResolver.Lookup(-465979137) };
            this.themeSelectedItem = MainWindow2.AppSettings.Instance.Theme;
            this.serialNumber = MainWindow2.AppSettings.Instance.SerialNumber;
            this.InitializeComponent();
            this.LoadSettings();
        }

        public bool IsAutoUpdate
        {
            get => this.isAutoUpdate;
            set
            {
                this.isAutoUpdate = value;
                MainWindow2.AppSettings.Instance.AutoUpdate = this.isAutoUpdate;
                this.OnPropertyChanged(StringResolver.Lookup(-465981047));
            }
        }

        public bool IsLogos
        {
            get => this.isLogos;
            set
            {
                this.isLogos = value;
                MainWindow2.AppSettings.Instance.IsLogo = this.isLogos;
                this.OnPropertyChanged(StringResolver.Lookup(-465981026));
            }
        }

        public bool IsAutohidePlaylist
        {
            get => this.isAutohidePlaylist;
            set
            {
                this.isAutohidePlaylist = value;
                MainWindow2.AppSettings.Instance.AutohidePlaylist = this.isAutohidePlaylist;
                this.OnPropertyChanged(StringResolver.Lookup(-465981080));
            }
        }

        public bool IsOsd
        {
            get => this.isOsd;
            set
            {
                this.isOsd = value;
                MainWindow2.AppSettings.Instance.IsOsd = this.isOsd;
                this.OnPropertyChanged(StringResolver.Lookup(-465981065));
            }
        }

        public string PlayerUserAgent
        {
            get => this.playerUserAgent;
            set
            {
                this.playerUserAgent = value;
                MainWindow2.AppSettings.Instance.PlayerUserAgent = this.playerUserAgent;
                this.OnPropertyChanged(StringResolver.Lookup(-465981117));
            }
        }

        public string StbUserAgent
        {
            get => this.stbUserAgent;
            set
            {
                this.stbUserAgent = value;
                MainWindow2.AppSettings.Instance.StbUserAgent = this.stbUserAgent;
                this.OnPropertyChanged(StringResolver.Lookup(-465981099));
            }
        }

        public string HeaderFields
        {
            get => this.headerFields;
            set
            {
                this.headerFields = value;
                MainWindow2.AppSettings.Instance.HeaderFields = this.headerFields;
                this.OnPropertyChanged(StringResolver.Lookup(-465981126));
            }
        }

        public string Timezone
        {
            get => this.timezone;
            set
            {
                this.timezone = value;
                MainWindow2.AppSettings.Instance.Timezone = this.timezone;
                this.OnPropertyChanged(StringResolver.Lookup(-465981169));
            }
        }

        public string RecLocation
        {
            get => this.recLocation;
            set
            {
                this.recLocation = value;
                MainWindow2.AppSettings.Instance.RecordingLocation = this.recLocation;
                this.OnPropertyChanged(StringResolver.Lookup(-465981160));
            }
        }

        public string PicturesLocation
        {
            get => this.picturesLocation;
            set
            {
                this.picturesLocation = value;
                MainWindow2.AppSettings.Instance.SnapshotsLocation = this.picturesLocation;
                this.OnPropertyChanged(StringResolver.Lookup(-465981202));
            }
        }

        public string Referrer
        {
            get => this.referrer;
            set
            {
                this.referrer = value;
                MainWindow2.AppSettings.Instance.Referrer = this.referrer;
                this.OnPropertyChanged(StringResolver.Lookup(-465981193));
            }
        }

        public int NetworkTimeout
        {
            get => this.networkTimeout;
            set
            {
                this.networkTimeout = value;
                MainWindow2.AppSettings.Instance.NetworkTimeout = this.networkTimeout;
                this.OnPropertyChanged(StringResolver.Lookup(-465981248));
            }
        }

        public double PlaylistWidth
        {
            get => this.playlistWidth;
            set
            {
                this.playlistWidth = value;
                MainWindow2.AppSettings.Instance.PlaylistWidth = this.playlistWidth;
                this.OnPropertyChanged(StringResolver.Lookup(-465981269));
            }
        }

        public double LogoSize
        {
            get => this.logoSize;
            set
            {
                this.logoSize = value;
                MainWindow2.AppSettings.Instance.LogoSize = this.logoSize;
                this.OnPropertyChanged(StringResolver.Lookup(-465981249));
            }
        }

        public ObservableCollection<string> MagSource
        {
            get => this.magSource;
            set
            {
                this.magSource = value;
                this.OnPropertyChanged(StringResolver.Lookup(-465981304));
            }
        }

        public string MagSelectedItem
        {
            get => this.magSelectedItem;
            set
            {
                if (this.magSelectedItem != value)
                {
                    this.magSelectedItem = value;
                    MainWindow2.AppSettings.Instance.StbModel = this.magSelectedItem;
                    this.OnPropertyChanged(StringResolver.Lookup(-465981288));
                }
            }
        }

        public ObservableCollection<string> ThemeSource
        {
            get => this.themeSource;
            set
            {
                this.themeSource = value;
                this.OnPropertyChanged(StringResolver.Lookup(-465981342));
            }
        }

        public string ThemeSelectedItem
        {
            get => this.themeSelectedItem;
            set
            {
                if (this.themeSelectedItem != value)
                {
                    Theme data = Theme.FromName(value);
                    if (data != null)
                    {
                        this.themeSelectedItem = value;
                        MainWindow2.AppSettings.Instance.Theme = this.themeSelectedItem;
                        this.ApplyTheme(data);
                        this.OnPropertyChanged(StringResolver.Lookup(-465981328));
                    }
                }
            }
        }

        public string SerialNumber
        {
            get => this.serialNumber;
            set
            {
                this.serialNumber = value;
                MainWindow2.AppSettings.Instance.SerialNumber = this.serialNumber;
                this.OnPropertyChanged(StringResolver.Lookup(-465981352));
            }
        }

        private void OnGridLoaded(object sender, RoutedEventArgs e)
        {
            SearchResult result = new SearchResult { HeaderText = StringResolver.Lookup(-465981395) };
            MainWindow2.ShowSearchResult(result);
        }

        private async void ApplyTheme(Theme theme)
        {
            ArcsHost previewPage = new ArcsHost
            {
                contentPanel = { Visibility = Visibility.Collapsed }
            };
            MainWindow2.NavigateToPage(previewPage);
            StyleManager.SetAppTheme(Application.Current.Resources, theme);
            await Task.Run(() => { });
            previewPage.IsArcsActive = false;
            MainWindow2.PopPage();
            base.InvalidateVisual();
        }

        private void LoadSettings()
        {
            this.ThemeSelectedItem = MainWindow2.AppSettings.Instance.Theme;
            this.RoamingDirTextBox.Text = MainWindow2.AppSettings.RoamingDir;
            this.PlayerUserAgent = MainWindow2.AppSettings.Instance.PlayerUserAgent;
            this.StbUserAgent = MainWindow2.AppSettings.Instance.StbUserAgent;
            this.HeaderFields = MainWindow2.AppSettings.Instance.HeaderFields;
            this.Referrer = MainWindow2.AppSettings.Instance.Referrer;
            this.Timezone = StringExtensions.IsNullOrEmpty(MainWindow2.AppSettings.Instance.Timezone) ? StringResolver.Lookup(-465992382) : MainWindow2.AppSettings.Instance.Timezone;
            this.MagSelectedItem = MainWindow2.AppSettings.Instance.StbModel;
            this.SerialNumber = MainWindow2.AppSettings.Instance.SerialNumber;
            this.NetworkTimeout = MainWindow2.AppSettings.Instance.NetworkTimeout;
            this.PlaylistWidth = MainWindow2.AppSettings.Instance.PlaylistWidth;
            this.LogoSize = MainWindow2.AppSettings.Instance.LogoSize;
            this.IsAutoUpdate = MainWindow2.AppSettings.Instance.AutoUpdate;
            this.IsLogos = MainWindow2.AppSettings.Instance.IsLogo;
            this.IsAutohidePlaylist = MainWindow2.AppSettings.Instance.AutohidePlaylist;
            this.IsOsd = MainWindow2.AppSettings.Instance.IsOsd;
            if (StringExtensions.IsNullOrEmpty(MainWindow2.AppSettings.Instance.RecordingLocation))
            {
                MainWindow2.AppSettings.Instance.RecordingLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), StringResolver.Lookup(-465992302), StringResolver.Lookup(-465992547));
            }
            if (StringExtensions.IsNullOrEmpty(MainWindow2.AppSettings.Instance.SnapshotsLocation))
            {
                MainWindow2.AppSettings.Instance.SnapshotsLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), StringResolver.Lookup(-465992302), StringResolver.Lookup(-465992577));
            }
            this.RecLocation = MainWindow2.AppSettings.Instance.RecordingLocation;
            this.PicturesLocation = MainWindow2.AppSettings.Instance.SnapshotsLocation;
        }

        private void OnBrowseRecordingClick(object sender, RoutedEventArgs e)
        {
            string selectedPath = this.RecLocation;
            if (StringExtensions.IsNullOrEmpty(selectedPath))
            {
                selectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + StringResolver.Lookup(-465981378);
            }
            try
            {
                if (!Directory.Exists(selectedPath))
                {
                    MainWindow2.AppSettings.Instance.RecordingLocation = selectedPath;
                    Directory.CreateDirectory(selectedPath);
                }
            }
            catch
            {
                selectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + StringResolver.Lookup(-465992601);
            }
            VistaFolderBrowserDialog dialog = new VistaFolderBrowserDialog
            {
                Description = StringResolver.Lookup(-465981414),
                UseDescriptionForTitle = true,
                SelectedPath = selectedPath
            };
            if (dialog.ShowDialog(Application.Current.MainWindow).Value)
            {
                string path = dialog.SelectedPath;
                this.RecLocation = path;
                MainWindow2.AppSettings.Instance.RecordingLocation = path;
            }
        }

        private void OnBrowseSnapshotsClick(object sender, RoutedEventArgs e)
        {
            string selectedPath = this.PicturesLocation;
            if (StringExtensions.IsNullOrEmpty(selectedPath))
            {
                selectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + StringResolver.Lookup(-465980444);
            }
            try
            {
                if (!Directory.Exists(selectedPath))
                {
                    MainWindow2.AppSettings.Instance.SnapshotsLocation = selectedPath;
                    Directory.CreateDirectory(selectedPath);
                }
            }
            catch
            {
                selectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + StringResolver.Lookup(-465992601);
            }
            VistaFolderBrowserDialog dialog = new VistaFolderBrowserDialog
            {
                Description = StringResolver.Lookup(-465981414),
                UseDescriptionForTitle = true,
                SelectedPath = selectedPath
            };
            if (dialog.ShowDialog(Application.Current.MainWindow).Value)
            {
                string path = dialog.SelectedPath;
                this.PicturesLocation = path;
                MainWindow2.AppSettings.Instance.SnapshotsLocation = path;
            }
        }

        private void OnHyperlinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
