/*
 * Manages the single error window: it builds the view around a given ErrorViewModel, shows or
 * refocuses it, and turns a close into a hide while error logs remain. AttachViewModel must run
 * before CreateWindow or ShowWindow, since both use the window it creates.
 */
using Manager.ViewModels;
using Manager.Views;
using System;
using System.ComponentModel;
using System.Windows;

namespace Manager.Operations
{
    class WindowError : IWindowService
    {
        public bool WindowOpen = false;
        public bool ViewDestroyed = false;
        Error error;

        public void AttachViewModel(ErrorViewModel vm)
        {
            error = new Error()
            {
                DataContext = vm
            };
        }

        public void CreateWindow()
        {
            if (!WindowOpen)
            {
                // The handlers are attached only when WindowOpen is false. A window that was
                // merely hidden keeps WindowOpen true, so reopening it goes through ShowWindow.
                error.Closing += new CancelEventHandler(HideWindow);
                error.Closed += CloseWindow;
                error.Show();
                WindowOpen = true;
                ViewDestroyed = false;
            }
            else
            {
                ShowWindow();
            }
        }

        public void ShowWindow()
        {
            if (!error.IsVisible)
                error.Show();
            if (error.WindowState == WindowState.Minimized)
                error.WindowState = WindowState.Normal;
            error.Activate();
            // Setting Topmost true and then false raises the window above others without leaving
            // it pinned there.
            error.Topmost = true;
            error.Topmost = false;
            error.Focus();
        }

        public void HideWindow(object sender, CancelEventArgs e)
        {
            ErrorViewModel vm = (ErrorViewModel)error.DataContext;
            if (vm.ErrorLogs.Count > 0)
            {
                // While any log entries remain, cancelling keeps the window object alive and only
                // hides it. With none, the close proceeds and the view model's Visibility is set
                // to "Hidden".
                e.Cancel = true;
                error.Hide();
            }
            else
            {
                WindowOpen = false;
                ViewDestroyed = true;
                vm.Visibility = "Hidden";
            }
        }

        public void CloseWindow(object sender, EventArgs e)
        {
            WindowOpen = false;
        }
    }
}
