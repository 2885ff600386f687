/*
 * Shows one LED indicator device: its tool and project binding, a ten-segment brightness bar and
 * buttons that send status light effects. When loaded, the page reads the binding from the saved
 * config and the current brightness from the serial port on a background task. Binding changes go
 * through SaveBinding, which writes the config, updates the fields and redraws through
 * RefreshBinding. Brightness clicks update the bar and cache at once, then pass the value to a
 * write loop that sends only the latest pending level. Serial writes for brightness and light
 * effects run through Task.Run and log their failures instead of throwing.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using IxroVex.Util;
using Microsoft.Win32;

namespace IxroVex.Pages.Devices;

public partial class WS2812Page : Page
{
    private const int BrightnessSegments = 10;

    private readonly DeviceDetectResult _device;
    // 绑定信息（工具 ID / 项目路径）
    private string? _toolId;
    private string? _projectPath;
    /// <summary>
    /// Set once the user clicks the bar, so a brightness read that finishes afterwards does not
    /// overwrite the chosen level.
    /// </summary>
    private bool _brightnessChangedByUser;
    /// <summary>
    /// Latest level waiting to be written; a newer click replaces it before it is sent.
    /// </summary>
    private byte? _pendingBrightness;
    /// <summary>
    /// True while SendBrightness is draining _pendingBrightness, so later clicks only queue a
    /// value.
    /// </summary>
    private bool _brightnessWriteLoopRunning;
    /// <summary>
    /// Segments in display order; the index used by UpdateBrightnessDisplay matches the order
    /// BuildBrightnessBar adds them.
    /// </summary>
    private readonly List<Border> _segmentBorders = [];

    public WS2812Page(DeviceDetectResult device)
    {
        InitializeComponent();
        _device = device;
        TitleText.Text = "AI工作状态指示灯 V1.2";
        PortText.Text = $"设备 {device.PortName}";
        ModelText.Text = "WD2B12";
        BuildBrightnessBar();
        // Loading waits for Loaded, so the binding and the serial read run once the page is shown
        // rather than in the constructor.
        Loaded += async (_, _) => await LoadAsync();
    }

    private async Task LoadAsync()
    {
        LoadBinding();
        // The serial read runs off the UI thread; a null result means no brightness was read.
        byte? current = await Task.Run(() => new WS2812Util().GetBrightness(_device.PortName));

        // Checked after the await, because a click during the read must win over the older value
        // read back.
        if (_brightnessChangedByUser)
        {
            return;
        }

        if (current.HasValue)
        {
            DeviceBrightnessCache.Set(_device.DeviceId, _device.PortName, current.Value);
        }

        // A failed read shows "--" with every segment dark, and the cache is left unchanged.
        UpdateBrightnessDisplay(current.HasValue ? DeviceBrightnessCache.ToPercent(current.Value) : null);
    }

    // 从配置读取当前设备的工具 / 项目绑定
    private void LoadBinding()
    {
        SavedDevice? saved = ConfigUtil.FindByDevice(ConfigUtil.Load().Devices, _device.DeviceId, _device.PortName);
        _toolId = saved?.ToolName;
        _projectPath = saved?.ProjectPath;
        RefreshBinding();
    }

    private void RefreshBinding()
    {
        // An unknown or null tool id is treated the same as no binding.
        ToolDefinition? tool = ToolCatalog.Find(_toolId);

        if (tool is null)
        {
            ToolIcon.Source = null;
            ToolNameText.Text = "未绑定AI工具";
            ToolNameText.Foreground = DeviceStatusViews.ToBrush("#9A9A9A");
        }
        else
        {
            ToolIcon.Source = new BitmapImage(new Uri(tool.Icon, UriKind.Absolute));
            ToolNameText.Text = tool.DisplayName;
            ToolNameText.Foreground = DeviceStatusViews.ToBrush("#384C5F");
        }

        ProjectText.Text = !string.IsNullOrEmpty(_projectPath) ? _projectPath : "绑定项目地址";
        ProjectText.Foreground = DeviceStatusViews.ToBrush(!string.IsNullOrEmpty(_projectPath) ? "#384C5F" : "#9A9A9A");
        UpdateBindingIcons();
        // The state list is rebuilt on every refresh, so it follows the tool that is currently
        // bound.
        StateList.ItemsSource = DeviceStatusViews.Build(lightUpEnabled: true, _toolId);
    }

    // 绑定状态图标：已绑定显示关闭按钮、隐藏向右箭头，未绑定反之
    private void UpdateBindingIcons()
    {
        // Like RefreshBinding, this tests whether the catalog knows the tool, not just whether an
        // id is set.
        bool hasTool = ToolCatalog.Find(_toolId) is not null;
        ToolUnbindIcon.Visibility = hasTool ? Visibility.Visible : Visibility.Collapsed;
        ToolArrowIcon.Visibility = hasTool ? Visibility.Collapsed : Visibility.Visible;

        bool hasProject = !string.IsNullOrEmpty(_projectPath);
        ProjectUnbindIcon.Visibility = hasProject ? Visibility.Visible : Visibility.Collapsed;
        ProjectArrowIcon.Visibility = hasProject ? Visibility.Collapsed : Visibility.Visible;
    }

    // 保存绑定到配置文件
    // manualUnbindTool=true 表示用户显式删除工具绑定，串口插拔/重开不再自动套用；仅替换工具时保持 false
    private void SaveBinding(string? toolName, string? projectPath, bool manualUnbindTool = false)
    {
        AppConfig cfg = ConfigUtil.Load();
        // 以设备自身身份定位配置项；配置中没有则新建该记录，并写入本次识别到的固件类型
        SavedDevice? entry = ConfigUtil.FindByDevice(cfg.Devices, _device.DeviceId, _device.PortName);

        if (entry is null)
        {
            entry = new SavedDevice
            {
                PortName = _device.PortName,
                DeviceId = _device.DeviceId,
                ProductType = _device.ProductType,
                ProtocolVersion = _device.ProtocolVersion,
                FirmwareVersion = _device.FirmwareVersion
            };
            cfg.Devices.Add(entry);
        }

        entry.ToolName = toolName;
        entry.ProjectPath = projectPath;

        // If no unbind flag is passed and the tool is empty, for example when only the project
        // changes on an unbound device, the existing ToolUnboundByUser value is kept.
        if (manualUnbindTool)
        {
            entry.ToolUnboundByUser = true;
        }
        else if (!string.IsNullOrEmpty(toolName))
        {
            entry.ToolUnboundByUser = false;
        }

        ConfigUtil.Save(cfg);
        Logger.WriteLog($"[设备详情] {_device.PortName} 绑定更新：工具={toolName ?? "(空)"}, 项目={projectPath ?? "(空)"}");
        // The fields are updated only after the save, so a failed save leaves the page showing the
        // previous binding.
        _toolId = toolName;
        _projectPath = projectPath;
        RefreshBinding();
    }

    private void BuildBrightnessBar()
    {
        // Each segment's Tag holds its level from 1 to 10; only the two end segments get rounded
        // outer corners, and a 2px gap separates the segments.
        for (int index = 0; index < BrightnessSegments; index++)
        {
            bool first = index == 0;
            bool last = index == BrightnessSegments - 1;

            Border segment = new()
            {
                Width = 26,
                Height = 8,
                CornerRadius = new CornerRadius(first ? 4 : 0, last ? 4 : 0, last ? 4 : 0, first ? 4 : 0),
                Background = DeviceStatusViews.ToBrush("#E9E9E9"),
                Margin = new Thickness(0, 0, last ? 0 : 2, 0),
                Cursor = Cursors.Hand,
                Tag = index + 1
            };
            segment.MouseLeftButtonUp += BrightnessSegment_Click;
            BrightnessBar.Children.Add(segment);
            _segmentBorders.Add(segment);
        }
    }

    private void UpdateBrightnessDisplay(int? percent)
    {
        BrightnessPercentText.Text = percent.HasValue ? $"{percent.Value}%" : "--";
        // The percentage maps to lit segments, rounding halves up, e.g. 45% gives 4.5 and lights 5
        // segments.
        int level = percent.HasValue ? (int)Math.Round(percent.Value / 100.0 * BrightnessSegments, MidpointRounding.AwayFromZero) : 0;
        var lit = DeviceStatusViews.ToBrush("#00C78A");
        var dark = DeviceStatusViews.ToBrush("#E9E9E9");
        for (int index = 0; index < _segmentBorders.Count; index++)
        {
            _segmentBorders[index].Background = index < level ? lit : dark;
        }
    }

    private void BrightnessSegment_Click(object sender, MouseButtonEventArgs e)
    {
        if (sender is not Border { Tag: int level })
        {
            return;
        }

        // Integer division is exact here because the level is 1 to 10, giving 10% steps.
        int percent = level * 100 / BrightnessSegments;
        // The percentage is scaled to 0-255 with Math.Round's default to-even rounding, e.g. level
        // 5 gives 127.5, which becomes 128, and level 10 gives 255.
        byte raw = (byte)Math.Round(percent / 100.0 * 255.0);

        // 记录用户操作亮度条：手动下发优先，后续异步读回不再覆盖进度条
        _brightnessChangedByUser = true;
        UpdateBrightnessDisplay(percent);
        DeviceBrightnessCache.Set(_device.DeviceId, _device.PortName, raw);
        SendBrightness(raw);
    }

    // 异步下发亮度，避免阻塞界面（串口卡顿时不卡 UI）
    // 串口写入在后台线程，当前写入未完成时只保留最后一个档位，写入结束后继续发送最新档位
    private async void SendBrightness(byte brightness)
    {
        // Set before the running check, so a click during a write replaces any level still
        // waiting.
        _pendingBrightness = brightness;

        if (_brightnessWriteLoopRunning)
        {
            return;
        }

        _brightnessWriteLoopRunning = true;

        try
        {
            // The loop ends only when no new level arrived during the last write, so the final
            // click is always sent. The flag and the pending value are read and written only
            // between awaits on the caller's context.
            while (_pendingBrightness is byte value)
            {
                _pendingBrightness = null;
                // A failed write is logged, and the loop still goes on to any newer pending level.
                try
                {
                    await Task.Run(() => new WS2812Util().SetBrightness(_device.PortName, value));
                }
                catch (Exception ex)
                {
                    Logger.WriteLog($"[设备详情] 串口 {_device.PortName} 设置亮度失败: {ex.Message}");
                }
            }
        }
        finally
        {
            // Cleared in finally so later clicks can start a new loop.
            _brightnessWriteLoopRunning = false;
        }
    }

    // 点击AI工具选择框打开工具列表弹出面板，选中即保存工具（热替换）
    private void ToolSelect_Click(object sender, MouseButtonEventArgs e)
    {
        try
        {
            OpenToolPopup();
        }
        catch (Exception ex)
        {
            Logger.WriteLog($"[设备详情] 打开工具列表失败: {ex.Message}");
            // OpenToolPopup hides the unbind icon before building the popup, so a failure here has
            // to restore the icons itself.
            UpdateBindingIcons();
        }
    }

    // 工具列表弹出面板：已安装工具或当前绑定工具可点选，其余置灰；选中即热替换绑定
    private void OpenToolPopup()
    {
        // Ids are compared without regard to case, matching the check against the bound tool
        // below.
        HashSet<string> installed = ToolCatalog.Installed().Select(tool => tool.Id)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // 弹出时隐藏关闭按钮、显示箭头
        ToolUnbindIcon.Visibility = Visibility.Collapsed;
        ToolArrowIcon.Visibility = Visibility.Visible;

        System.Windows.Controls.Primitives.Popup popup = new()
        {
            StaysOpen = false,
            AllowsTransparency = true
        };
        // Restores the icons for the current binding whenever the popup closes, whether a tool was
        // picked or the user clicked away.
        popup.Closed += (_, _) => UpdateBindingIcons();

        Border panelBorder = new()
        {
            Width = 250,
            Height = 324,
            Margin = new Thickness(20),
            Padding = new Thickness(15),
            Background = Brushes.White,
            BorderThickness = new Thickness(0),
            CornerRadius = new CornerRadius(8),
            Effect = new System.Windows.Media.Effects.DropShadowEffect
            {
                Color = DeviceStatusViews.ToBrush("#ACACAC").Color,
                BlurRadius = 12,
                ShadowDepth = 4,
                Direction = 270,
                Opacity = 0.25
            }
        };

        // 列表模板仅含 ScrollViewer 与 ItemsPresenter，禁用横向滚动、按需显示纵向滚动条
        ListBox list = new()
        {
            BorderThickness = new Thickness(0),
            Padding = new Thickness(0),
            Background = Brushes.Transparent,
            ItemContainerStyle = ToolItemStyle(),
            Template = (ControlTemplate)System.Windows.Markup.XamlReader.Parse(
                "<ControlTemplate TargetType='ListBox' xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>" +
                "<ScrollViewer Focusable='False' HorizontalScrollBarVisibility='Disabled' VerticalScrollBarVisibility='Auto'>" +
                "<ItemsPresenter/>" +
                "</ScrollViewer>" +
                "</ControlTemplate>")
        };

        foreach (ToolDefinition tool in ToolCatalog.All)
        {
            // The tool that is already bound stays selectable even when it is not detected as
            // installed.
            bool available = installed.Contains(tool.Id) || string.Equals(tool.Id, _toolId, StringComparison.OrdinalIgnoreCase);

            StackPanel row = new()
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal
            };
            row.Children.Add(new Image
            {
                Source = new BitmapImage(new Uri(tool.Icon, UriKind.Absolute)),
                Width = 20,
                Height = 20,
                Margin = new Thickness(0, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Stretch = System.Windows.Media.Stretch.Uniform
            });
            row.Children.Add(new TextBlock
            {
                Text = tool.DisplayName,
                VerticalAlignment = VerticalAlignment.Center
            });

            ListBoxItem item = new()
            {
                Content = row,
                IsEnabled = available
            };
            // 除最后一项外，每项下方留 6px 间距
            item.Margin = tool == ToolCatalog.All[^1]
                ? new Thickness(0)
                : new Thickness(0, 0, 0, 6);

            if (!available)
            {
                item.Opacity = 0.45;
            }

            // Selecting an item closes the popup, saves the new tool with the current project
            // kept, and then asks the installer to configure that tool. A failure in either step
            // is logged.
            item.Selected += (_, _) =>
            {
                popup.IsOpen = false;
                try
                {
                    SaveBinding(tool.Id, _projectPath);
                    ToolInstaller.EnsureConfigured(tool.Id);
                }
                catch (Exception ex)
                {
                    Logger.WriteLog($"[设备详情] 选择工具 {tool.Id} 失败: {ex.Message}");
                }
            };

            list.Items.Add(item);
        }

        panelBorder.Child = list;

        // The 20px margin around the panel leaves room for the drop shadow in the transparent
        // popup. The -20 horizontal offset cancels the left margin, and the -16 vertical offset
        // leaves a 4px gap below the select box.
        popup.Child = new Grid { Children = { panelBorder } };
        popup.PlacementTarget = ToolSelectBox;
        popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
        popup.HorizontalOffset = -20;
        popup.VerticalOffset = -16;
        popup.IsOpen = true;
    }

    // AI工具列表项样式：选项高度 44px，悬停/选中时以 #3EE0C8 描边
    private static Style ToolItemStyle()
    {
        // 圆角矩形项模板；悬停/选中时边框变色
        ControlTemplate template = (ControlTemplate)System.Windows.Markup.XamlReader.Parse(
            "<ControlTemplate TargetType='ListBoxItem' xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>" +
            "<Border x:Name='bd' Background='#1A9A9A9A' BorderBrush='Transparent' BorderThickness='1' CornerRadius='8'>" +
            "<ContentPresenter Margin='12,0' HorizontalAlignment='Left' VerticalAlignment='Center'/>" +
            "</Border>" +
            "<ControlTemplate.Triggers>" +
            "<Trigger Property='IsMouseOver' Value='True'><Setter TargetName='bd' Property='BorderBrush' Value='#3EE0C8'/></Trigger>" +
            "<Trigger Property='IsSelected' Value='True'><Setter TargetName='bd' Property='BorderBrush' Value='#3EE0C8'/></Trigger>" +
            "</ControlTemplate.Triggers>" +
            "</ControlTemplate>");

        Style style = new(typeof(ListBoxItem));
        // Height, cursor, font and foreground come from setters, and the parsed template draws the
        // rounded border whose colour the triggers change.
        style.Setters.Add(new Setter(HeightProperty, 44d));
        style.Setters.Add(new Setter(CursorProperty, Cursors.Hand));
        style.Setters.Add(new Setter(Control.FontSizeProperty, 14d));
        style.Setters.Add(new Setter(Control.ForegroundProperty, DeviceStatusViews.ToBrush("#384C5F")));
        style.Setters.Add(new Setter(Control.TemplateProperty, template));
        return style;
    }

    // 删除工具绑定：用户显式删除后置 ToolUnboundByUser，串口插拔/重开不再自动套用绑定
    private void UnbindTool_Click(object sender, MouseButtonEventArgs e)
    {
        // Marking the event handled stops the mouse-up from bubbling to handlers on enclosing
        // elements.
        e.Handled = true;
        // The project binding is kept; only the tool is cleared, and it is flagged as removed by
        // the user.
        SaveBinding(null, _projectPath, manualUnbindTool: true);
    }

    // 点击项目目录框打开文件夹选择器
    private void ProjectSelect_Click(object sender, MouseButtonEventArgs e)
    {
        OpenFolderDialog dialog = new()
        {
            Title = "选择项目目录"
        };

        // A saved path that no longer exists is not used as the starting folder.
        if (!string.IsNullOrEmpty(_projectPath) && Directory.Exists(_projectPath))
        {
            dialog.InitialDirectory = _projectPath;
        }

        // If the dialog is cancelled, the binding stays as it was.
        if (dialog.ShowDialog() == true)
        {
            SaveBinding(_toolId, dialog.FolderName);
        }
    }

    // 解除项目目录绑定（仅清空项目路径）
    private void UnbindProject_Click(object sender, MouseButtonEventArgs e)
    {
        // As with the tool unbind, this keeps the click from reaching enclosing handlers.
        e.Handled = true;
        SaveBinding(_toolId, null);
    }

    // 左上角返回箭头返回上一页
    private void Back_Click(object sender, RoutedEventArgs e)
    {
        // Nothing happens when the page is not hosted in a navigation container.
        NavigationService?.GoBack();
    }

    // 点亮：点击工作状态列表中的按钮，下发对应状态的灯效
    // 串口写入在后台线程完成，避免卡住 UI
    private async void LightUp_Click(object sender, RoutedEventArgs e)
    {
        // The state key comes from the clicked element's Tag; anything that is not a string is
        // ignored.
        if (sender is not FrameworkElement { Tag: string stateKey })
        {
            return;
        }

        // The util and the port are captured before the background task, so the task does not
        // touch the page.
        WS2812Util util = new();
        string port = _device.PortName;

        try
        {
            await Task.Run(() =>
            {
                // An unrecognised key matches no case and sends nothing.
                switch (stateKey)
                {
                    case "start":
                        util.Start(port);
                        break;
                    case "run":
                        util.Run(port);
                        break;
                    case "wait":
                        util.Wait(port);
                        break;
                    case "error":
                        util.Error(port);
                        break;
                    case "free":
                        util.Free(port);
                        break;
                    case "end":
                        util.End(port);
                        break;
                }
            });
        }
        catch (Exception ex)
        {
            Logger.WriteLog($"[设备详情] 串口 {port} 下发状态 {stateKey} 失败: {ex.Message}");
        }
    }
}
