/*
 * Opens the Modbus packet window with a new view model. Later calls bring the existing window
 * forward until it closes.
 */
using Manager.ViewModels;
using Manager.Views;
using System;
using System.Windows;

namespace Manager.Operations
{
    class WindowModbusPacket : IWindowService
    {
        public bool WindowOpen = false;
        ModbusPacket modbus_packet;

        public void CreateWindow()
        {
            if (!WindowOpen)
            {
                // A new window and ModbusPacketViewModel are built on every open after a close, so
                // nothing from the earlier window carries over.
                modbus_packet = new ModbusPacket()
                {
                    DataContext = new ModbusPacketViewModel()
                };
                modbus_packet.Closed += CloseWindow;
                modbus_packet.Show();
                WindowOpen = true;
            }
            else
            {
                ShowWindow();
            }
        }

        public void ShowWindow()
        {
            if (!modbus_packet.IsVisible)
                modbus_packet.Show();
            if (modbus_packet.WindowState == WindowState.Minimized)
                modbus_packet.WindowState = WindowState.Normal;
            modbus_packet.Activate();
            // The true-then-false Topmost pair lifts the window to the front without keeping it
            // above others.
            modbus_packet.Topmost = true;
            modbus_packet.Topmost = false;
            modbus_packet.Focus();
        }

        public void CloseWindow(object sender, EventArgs e)
        {
            WindowOpen = false;
        }
    }
}
