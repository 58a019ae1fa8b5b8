using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Manager.Models;
using Manager.Operations;

namespace Manager.ViewModels
{
    /// <summary>
    /// Collects the errors published as "LogError" and shows them in the <see cref="Views.Error"/> window.
    /// </summary>
    public class ErrorViewModel : ViewModelBase
    {
        private string _visibility = "Hidden";
        private WindowError _window_error = new WindowError();

        /// <summary>
        /// The errors logged since the log was last cleared.
        /// </summary>
        public ObservableCollection<ErrorLog> ErrorLogs { get; } = new ObservableCollection<ErrorLog>();

        /// <summary>
        /// "Visible" while errors are waiting to be read, else "Hidden".
        /// </summary>
        public string Visibility
        {
            get => _visibility;
            set
            {
                _visibility = value;
                NotifyPropertyChanged(nameof(Visibility));
            }
        }

        /// <summary>
        /// Command that opens the error window
        /// </summary>
        public ICommand Button_ShowErrors { get; set; }

        /// <summary>
        /// Command that empties the log
        /// </summary>
        public ICommand Button_ClearLog { get; set; }

        /// <summary>
        /// Subscribes to "LogError" and makes the error window ready.
        /// </summary>
        public ErrorViewModel()
        {
            _window_error.AttachViewModel(this);

            Button_ShowErrors = new RelayCommand(ShowErrors, ButtonIsEnabled);
            Button_ClearLog = new RelayCommand(ClearLog, ButtonIsEnabled);

            Mediator.Subscribe("LogError", LogError);
        }

        private bool ButtonIsEnabled()
        {
            return true;
        }

        /// <summary>
        /// Adds an error (Source, Object, Error and, to open the window at once, PopUp "True") on the UI thread.
        /// </summary>
        private void LogError(object a_error)
        {
            Dictionary<string, string> error = (Dictionary<string, string>)a_error;

            Application.Current.Dispatcher.Invoke(() =>
            {
                ErrorLogs.Add(new ErrorLog
                {
                    Source = error["Source"],
                    Object = error["Object"],
                    Error = error["Error"],
                    Colour = "Red"
                });
                Visibility = "Visible";

                if (error.ContainsKey("PopUp") && error["PopUp"] == "True")
                {
                    ShowErrors();
                }
            });
        }

        private void ShowErrors()
        {
            if (_window_error.ViewDestroyed)
            {
                _window_error.AttachViewModel(this);
            }
            _window_error.CreateWindow();
        }

        private void ClearLog()
        {
            ErrorLogs.Clear();
            Visibility = "Hidden";
        }
    }
}
