/*
 * Wraps one subtitle search result for display, passing its text fields through and adding a
 * download state that notifies bindings. Download sets that state, awaits the result's own
 * download, then reports the returned path to DownloadCompleteAction listeners.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using libmpv.OSDB;

namespace belreren.Controls.Subtitles
{
    public class SubtitleEntry : INotifyPropertyChanged
    {
        private readonly ISubtitleResultItem _model;
        private string _downloadState;

        public SubtitleEntry(ISubtitleResultItem item)
        {
            _model = item;
        }

        public event Action<string> DownloadCompleteAction;

        public string Name { get => _model.Name; }
        public string Language { get => _model.Language; }
        public string Rating { get => _model.Rating; }
        public string Release { get => _model.Release; }

        public string DownloadState
        {
            get { return _downloadState; }
            set { _downloadState = value; OnPropertyChanged(nameof(DownloadState)); }
        }

        /// <summary>
        /// Each read builds a new command around Download.
        /// </summary>
        public ICommand DownloadCommand { get => new RelayCommand(Download); }

        public async void Download()
        {
            DownloadState = "Downloading";
            var resultPath = await _model.Download(null);
            // A null path from the model is what marks the download as failed.
            DownloadState = resultPath != null ? "Downloaded" : "Failed";
            // Listeners are called on failure too, and then receive null.
            DownloadCompleteAction?.Invoke(resultPath);
        }

        public ISubtitleResultItem Model => _model;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
