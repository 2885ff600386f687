using System.Windows;
using System.Windows.Controls;
using IxroVex.Util;
namespace IxroVex.Pages;
public partial class LogPage : Page
{
    public LogPage()
    {
        InitializeComponent();
        // History is loaded and the Logger events are subscribed only once the page is loaded, so
        // nothing arrives before InitializeComponent has created LogTextBox; they are dropped on
        // unload, so a page shown again subscribes once and a page left behind can be released.
        Loaded += (_, _) => LoadLogs();
        Unloaded += (_, _) =>
        {
            Logger.LogUpdated -= OnLogUpdated;
            Logger.LogCleared -= OnLogCleared;
        };
    }
    private void LoadLogs()
    {
        // 先加载历史日志
        var lines = Logger.GetLogs();
        LogTextBox.Text = string.Join("\n", lines);
        LogTextBox.ScrollToEnd();
        // 订阅新日志
        Logger.LogUpdated += OnLogUpdated;
        Logger.LogCleared += OnLogCleared;
    }
    private void OnLogUpdated(string line)
    {
        // 使用 Dispatcher 确保在 UI 线程更新
        Dispatcher.Invoke(() =>
        {
            // The separator goes in only when text already exists, so the first line after a clear
            // or an empty history never starts with a blank line.
            if (!string.IsNullOrEmpty(LogTextBox.Text))
                LogTextBox.AppendText("\n");
            LogTextBox.AppendText(line);
            LogTextBox.ScrollToEnd();
        });
    }
    private void OnLogCleared()
    {
        Dispatcher.Invoke(() => LogTextBox.Clear());
    }
    private void Clear_Click(object sender, RoutedEventArgs e)
    {
        // Clearing only asks Logger to clear; the box empties when the LogCleared event comes back
        // through OnLogCleared.
        var result = MessageBox.Show("确定要清空所有日志吗？", "确认",
            MessageBoxButton.YesNo, MessageBoxImage.Question);
        if (result == MessageBoxResult.Yes)
        {
            Logger.ClearLogs();
        }
    }
}
