using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using IxroVex.Controls;
using IxroVex.Pages;
using IxroVex.Pages.Devices;
using IxroVex.Util;

namespace IxroVex;

public partial class MainWindow : Window
{
    /// <summary>
    /// The device list is the first page shown.
    /// </summary>
    public MainWindow()
    {
        InitializeComponent();
        ShowDevices();
    }

    // One button per serial port; the lamp page's back arrow returns to this list.
    private void ShowDevices()
    {
        CenteredWrapPanel panel = new();
        foreach (string port in SerialPort.GetPortNames())
        {
            Button button = new() { Content = port, Width = 120, Height = 44, Margin = new Thickness(0, 0, 8, 8) };
            // Each foreach pass gets its own port variable, so every button opens the port it is
            // labelled with. The detect result carries only the port name.
            button.Click += (_, _) => MainFrame.Navigate(new WS2812Page(new DeviceDetectResult { PortName = port }));
            panel.Children.Add(button);
        }
        // The list is rebuilt on every call, so Devices picks up newly plugged ports.
        MainFrame.Navigate(panel);
    }

    private void Devices_Click(object sender, RoutedEventArgs e) => ShowDevices();

    private void Settings_Click(object sender, RoutedEventArgs e) => MainFrame.Navigate(new SettingsPage());

    private void Log_Click(object sender, RoutedEventArgs e) => MainFrame.Navigate(new LogPage());
}
