/*
 * Opens the measurement options window with a new view model. While it stays open, later calls
 * refocus it instead of creating another.
 */
using Manager.ViewModels;
using Manager.Views;
using System;
using System.Windows;

namespace Manager.Operations
{
    class WindowMeasurementOptions : IWindowService
    {
        public bool WindowOpen = false;
        MeasurementOptions measurementOptions;

        public void CreateWindow()
        {
            if (!WindowOpen)
            {
                measurementOptions = new MeasurementOptions()
                {
                    DataContext = new MeasurementOptionsViewModel()
                };
                // Closed resets WindowOpen, so the next CreateWindow builds a new window and
                // MeasurementOptionsViewModel rather than reusing the closed one.
                measurementOptions.Closed += CloseWindow;
                measurementOptions.Show();
                WindowOpen = true;
            }
            else
            {
                ShowWindow();
            }
        }

        public void ShowWindow()
        {
            if (!measurementOptions.IsVisible)
                measurementOptions.Show();
            if (measurementOptions.WindowState == WindowState.Minimized)
                measurementOptions.WindowState = WindowState.Normal;
            measurementOptions.Activate();
            // Toggling Topmost brings the window in front of others, then lets it fall back to
            // normal stacking.
            measurementOptions.Topmost = true;
            measurementOptions.Topmost = false;
            measurementOptions.Focus();
        }

        public void CloseWindow(object sender, EventArgs e)
        {
            WindowOpen = false;
        }
    }
}
