/*
 * Lists the tools found by ToolInstaller.DetectAll, lets the user configure one, and reports the
 * outcome. SettingsPage rebuilds its Tools collection on every load and after every configure
 * attempt. A result ending in the success suffix opens ConfigureResultDialog, a code-built popup;
 * any other result goes to a plain message box. Each ToolItem wraps one detected tool for binding
 * and raises change events for its two flags. BoolToBorderBgConverter turns such a flag into a
 * background brush.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using IxroVex.Util;
using Brushes = System.Windows.Media.Brushes;
namespace IxroVex.Pages;
public partial class SettingsPage : Page
{
    /// <summary>
    /// Tools is created once and never replaced, and ToolsList is pointed at it in the constructor,
    /// so later Clear and Add calls reach the list through collection-change notifications.
    /// </summary>
    public ObservableCollection<ToolItem> Tools { get; } = new();
    public SettingsPage()
    {
        InitializeComponent();
        ToolsList.ItemsSource = Tools;
        // This runs on every Loaded, so tool states are detected afresh each time the page is
        // shown.
        Loaded += (_, _) => RefreshStatus();
    }
    private void RefreshStatus()
    {
        // Clearing first keeps one entry per detected tool; without it, repeated loads would
        // append duplicates.
        Tools.Clear();
        foreach (var info in ToolInstaller.DetectAll())
            Tools.Add(new ToolItem(info));
    }
    private void DocBanner_Click(object sender, MouseButtonEventArgs e)
    {
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
            "https://www.vendor.example/product/info/AI-RGB-USB.html") { UseShellExecute = true });
    }
    private void Configure_Click(object sender, RoutedEventArgs e)
    {
        // Each Configure button carries its tool name in Tag; a click from anything else, or with
        // a non-string Tag, is ignored.
        if (sender is not Button btn || btn.Tag is not string toolName)
            return;
        var result = ToolInstaller.Configure(toolName);
        // Success is recognised only by the suffix of the returned text; every other result,
        // failures included, goes to the plain message box.
        if (result.EndsWith("配置成功"))
        {
            // 成功弹窗：自定义居中弹窗
            var dialog = new ConfigureResultDialog(toolName, result) { Owner = Window.GetWindow(this) };
            // Owner was set so that CenterOwner can centre the dialog over the page's window;
            // ShowDialog blocks, so the refresh below runs only after the dialog closes.
            dialog.ShowDialog();
        }
        else
        {
            MessageBox.Show(result, toolName, MessageBoxButton.OK, MessageBoxImage.Information);
        }
        // The list is rebuilt after either outcome so the installed and configured flags reflect
        // the attempt just made.
        RefreshStatus();
    }
}
/// <summary>
/// The visible card is the inner Border; the window itself is borderless with a transparent
/// background, and it needs an Owner for CenterOwner to place it.
/// </summary>
public class ConfigureResultDialog : Window
{
    public ConfigureResultDialog(string toolName, string message)
    {
        WindowStyle = WindowStyle.None;
        AllowsTransparency = true;
        Background = Brushes.Transparent;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        // The 320 x 250 window around the 280 x 210 card leaves a 20 px transparent band on each
        // side, where the drop shadow is drawn; its opacity 0x26 / 255 is about 0.15.
        Width = 320;
        Height = 250;
        var border = new Border
        {
            Width = 280,
            Height = 210,
            CornerRadius = new System.Windows.CornerRadius(8),
            Background = Brushes.White,
            Effect = new DropShadowEffect
            {
                Color = System.Windows.Media.Colors.Black,
                Opacity = 0x26 / 255.0,
                ShadowDepth = 4,
                BlurRadius = 12,
                Direction = 270
            }
        };
        // All three parts share the grid's single cell and are placed only by top margins: title
        // bar at 16, divider at 52, content at 77. Children added later draw on top, so the title
        // bar and divider sit above the content stack.
        var grid = new Grid();
        // 标题栏（边距 16px）
        var titleBar = new Grid
        {
            Margin = new Thickness(16, 16, 16, 0),
            VerticalAlignment = VerticalAlignment.Top
        };
        // 工具图标 + 名字
        var leftPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center };
        leftPanel.Children.Add(new System.Windows.Controls.Image
        {
            Source = new BitmapImage(new Uri($"pack://application:,,,/Assets/{toolName}.png", UriKind.Absolute)),
            Width = 24, Height = 24,
            Stretch = Stretch.Uniform,
            Margin = new Thickness(0, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center
        });
        leftPanel.Children.Add(new TextBlock
        {
            Text = toolName,
            FontSize = 14,
            FontWeight = FontWeights.Normal,
            Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x38, 0x4C, 0x5F)),
            VerticalAlignment = VerticalAlignment.Center
        });
        // 关闭按钮
        var closeBtn = new Border { Cursor = Cursors.Hand, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
        var closeImg = new System.Windows.Controls.Image
        {
            Source = new BitmapImage(new Uri("pack://application:,,,/Assets/close.png", UriKind.Absolute)),
            Width = 14, Height = 14,
            Stretch = Stretch.Uniform
        };
        closeBtn.Child = closeImg;
        // The close control is a Border rather than a Button, so it closes on a left mouse press
        // instead of a click.
        closeBtn.MouseLeftButtonDown += (_, _) => Close();
        titleBar.Children.Add(leftPanel);
        titleBar.Children.Add(closeBtn);
        // 分割线
        var divider = new Border
        {
            Width = 256,
            Height = 1,
            Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0x26, 0, 0, 0)),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 52, 0, 0)
        };
        // 结果区域
        var resultImg = new System.Windows.Controls.Image
        {
            Source = new BitmapImage(new Uri("pack://application:,,,/Assets/wancheng1.png", UriKind.Absolute)),
            Width = 32, Height = 32,
            Stretch = Stretch.Uniform
        };
        var resultText = new TextBlock
        {
            Text = message,
            FontSize = 14,
            FontWeight = FontWeights.Normal,
            Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x38, 0x4C, 0x5F)),
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Center,
            Margin = new Thickness(16, 10, 16, 24)
        };
        // 确定按钮
        var confirmBtn = new Button { Content = "确定", Width = 80, Height = 36 };
        // FindResource throws if the application resources hold no SecondaryButton style.
        confirmBtn.Style = (Style)Application.Current.FindResource("SecondaryButton");
        confirmBtn.Click += (_, _) => Close();
        var contentStack = new StackPanel { Orientation = Orientation.Vertical, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 77, 0, 0) };
        contentStack.Children.Add(resultImg);
        contentStack.Children.Add(resultText);
        contentStack.Children.Add(confirmBtn);
        grid.Children.Add(contentStack);
        grid.Children.Add(titleBar);
        grid.Children.Add(divider);
        border.Child = grid;
        Content = border;
        // Escape works only while the dialog has keyboard focus, since KeyDown comes through the
        // focused element.
        KeyDown += (_, e) => { if (e.Key == Key.Escape) Close(); };
    }
}
/// <summary>
/// Only IsInstalled and IsConfigured raise PropertyChanged; later changes to Name and Icon are not
/// reported to the UI.
/// </summary>
public class ToolItem : INotifyPropertyChanged
{
    public string Name { get; set; } = "";
    public string Icon { get; set; } = "";
    private bool _isInstalled;
    private bool _isConfigured;
    public bool IsInstalled { get => _isInstalled; set { _isInstalled = value; OnPropertyChanged(nameof(IsInstalled)); } }
    public bool IsConfigured { get => _isConfigured; set { _isConfigured = value; OnPropertyChanged(nameof(IsConfigured)); } }
    /// <summary>
    /// The constructor writes the backing fields directly, so no change events fire during
    /// construction. The icon URI follows the same Assets/{name}.png pattern the dialog uses.
    /// </summary>
    public ToolItem(ToolInstaller.ToolInfo info)
    {
        Name = info.Name;
        Icon = $"pack://application:,,,/Assets/{info.Name}.png";
        _isInstalled = info.IsInstalled;
        _isConfigured = info.IsConfigured;
    }
    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
/// <summary>
/// True maps to a brush with alpha 0x1A (about 10%), and anything else, including null or non-bool
/// values, maps to alpha 0x26 (about 15%). ConvertBack throws, so the converter suits one-way
/// bindings only.
/// </summary>
public class BoolToBorderBgConverter : System.Windows.Data.IValueConverter
{
    public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
        if (value is bool b && b)
            return new SolidColorBrush(System.Windows.Media.Color.FromArgb(0x1A, 0x00, 0xC7, 0x8A));
        return new SolidColorBrush(System.Windows.Media.Color.FromArgb(0x26, 0xFF, 0xBD, 0x39));
    }
    public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture) => throw new System.NotSupportedException();
}
