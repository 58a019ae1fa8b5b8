/*
 * Keeps one Settings window: CreateWindow builds it on the first call and later brings it forward,
 * and the Closed handler clears WindowOpen so the next call builds a new one.
 */
using System;
using System.Windows;
using Manager.Views;

namespace Manager.Operations
{
    /// <summary>
    /// Opens the <see cref="Settings"/> window, which edits <see cref="Properties.Settings.Default"/> directly.
    /// </summary>
    class WindowSettings : IWindowService
    {
        public bool WindowOpen = false;
        Settings settings;

        public void CreateWindow()
        {
            if (!WindowOpen)
            {
                settings = new Settings()
                {
                    DataContext = Properties.Settings.Default
                };
                // Without this, WindowOpen stays true after the user closes the window, so later
                // calls would try to show the closed one.
                settings.Closed += CloseWindow;
                settings.Show();
                WindowOpen = true;
            }
            else
            {
                ShowWindow();
            }
        }

        public void ShowWindow()
        {
            if (!settings.IsVisible)
                settings.Show();
            if (settings.WindowState == WindowState.Minimized)
                settings.WindowState = WindowState.Normal;
            settings.Activate();
            // Turning Topmost on and then off lifts the window above others without pinning it
            // there.
            settings.Topmost = true;
            settings.Topmost = false;
            settings.Focus();
        }

        public void CloseWindow(object sender, EventArgs e)
        {
            WindowOpen = false;
        }
    }
}
