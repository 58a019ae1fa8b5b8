using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using Manager.Models;
using Manager.Operations;

namespace Manager.ViewModels
{
    /// <summary>
    /// The firmware update tab: sends a firmware image to the probe, which restarts with it.
    /// </summary>
    public class FirmwareUpdateViewModel : ViewModelBase
    {
        private MainProbe _probe;

        /// <summary>
        /// The tab name and title of the ViewModel
        /// </summary>
        public string TabTitle { get; protected set; } = "Firmware Update";

        /// <summary>
        /// The probe the firmware is sent to
        /// </summary>
        public MainProbe Probe
        {
            get => _probe;
            set
            {
                _probe = value;
                NotifyPropertyChanged(nameof(Probe));
            }
        }

        /// <summary>
        /// An update can start only while the probe is connected and idle
        /// </summary>
        public bool IsEnabled
        {
            // False while UPDATING or COMMUNICATING, so no second update can start while the probe
            // is busy.
            get => Probe.Status == MainProbe.State.CONNECTED;
        }

        /// <summary>
        /// The packets sent and the replies received during the update
        /// </summary>
        public ObservableCollection<string> UpdateLog { get; } = new ObservableCollection<string>();

        /// <summary>
        /// Command for the button that chooses an image file and sends it
        /// </summary>
        public ICommand Button_UpdateFirmware { get; set; }

        /// <summary>
        /// The constructor for FirmwareUpdateViewModel
        /// </summary>
        /// <param name="a_probe"><see cref="MainProbe"/></param>
        public FirmwareUpdateViewModel(MainProbe a_probe)
        {
            _probe = a_probe;

            Button_UpdateFirmware = new RelayCommand(UpdateFirmware, ButtonIsEnabled);

            Mediator.Subscribe("UpdateFirmwareUpdateCommsLog", UpdateFirmwareUpdateCommsLog);
            Mediator.Subscribe("FirmwareUpdateViewModelUpdateGUI", FirmwareUpdateViewModelUpdateGUI);
        }

        private bool ButtonIsEnabled()
        {
            return true;
        }

        /// <summary>
        /// Sends the chosen image on a worker thread; the probe restarts after a successful update, so it is disconnected.
        /// </summary>
        private void UpdateFirmware()
        {
            OpenFileDialog dialog = new OpenFileDialog { Filter = "Firmware image (*.bin)|*.bin|All files (*.*)|*.*" };
            // ShowDialog returns a nullable bool, and both false and null mean the dialog was
            // cancelled.
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            byte[] image;
            try
            {
                // The whole image is read into memory before anything is sent. Only I/O and access
                // errors are logged here; any other exception propagates.
                image = System.IO.File.ReadAllBytes(dialog.FileName);
            }
            catch (System.Exception e) when (e is System.IO.IOException || e is System.UnauthorizedAccessException)
            {
                Mediator.Publish("LogError", new Dictionary<string, string>
                {
                    { "Source", "Firmware Update" },
                    { "Object", "File" },
                    { "Error", e.Message }
                });
                return;
            }

            // Runs on a worker so the UI thread stays free while log lines are added through the
            // dispatcher.
            Thread thread = new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;

                // UPDATING is set before the GUI refresh so every tab disables its controls for
                // the whole transfer.
                Probe.Status = MainProbe.State.UPDATING;
                PublishUpdateGUI();

                Mediator.Publish("ModbusCommsTx", new Dictionary<string, object>
                {
                    { "ControlChar", MainProbe.ModbusControlChars.WRITE_FIRMWARE },
                    { "Firmware", image }
                });

                // After a reply, the ForceDisconnect handler takes over the probe state, and this
                // method never sets CONNECTED.
                if (Probe.MsgRxd)
                {
                    Mediator.Publish("ForceDisconnect", null);
                    return;
                }

                Mediator.Publish("LogError", new Dictionary<string, string>
                {
                    { "Source", "Firmware Update" },
                    { "Object", "Probe" },
                    { "Error", $"Firmware update failed - {Probe.ActiveError}" },
                    { "PopUp", "True" }
                });
                // Restores CONNECTED so controls re-enable after a failed update.
                Probe.Status = MainProbe.State.CONNECTED;
                PublishUpdateGUI();
            });

            thread.Start();
        }

        private void PublishUpdateGUI()
        {
            Mediator.Publish("CommsViewModelUpdateGUI", null);
            Mediator.Publish("HomeViewModelUpdateGUI", null);
            Mediator.Publish("ConfigViewModelUpdateGUI", new Dictionary<string, bool> { { "UpdateOptions", false } });
            Mediator.Publish("MeasurementViewModelUpdateGUI", null);
            Mediator.Publish("ModbusViewModelUpdateGUI", null);
            Mediator.Publish("FirmwareUpdateViewModelUpdateGUI", null);
        }

        /// <summary>
        /// Adds a line to the update log on the UI thread.
        /// </summary>
        public void UpdateFirmwareUpdateCommsLog(object a_line)
        {
            // Invoke blocks the sending thread until the line is added. Anything other than a
            // string fails the cast.
            Application.Current.Dispatcher.Invoke(() => UpdateLog.Add((string)a_line));
        }

        /// <summary>
        /// Refreshes whether an update can start.
        /// </summary>
        public void FirmwareUpdateViewModelUpdateGUI(object arg)
        {
            NotifyPropertyChanged(nameof(Probe));
            NotifyPropertyChanged(nameof(IsEnabled));
        }
    }
}
