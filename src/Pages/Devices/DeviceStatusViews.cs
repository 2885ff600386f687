using System.Windows.Media;

namespace IxroVex.Pages.Devices;

/// <summary>One row of the lamp page's state list; Key is what LightUp_Click switches on.</summary>
public record DeviceStateView(string Key, string Name, bool LightUpEnabled);

public static class DeviceStatusViews
{
    /// <summary>
    /// This is the display order. Build keeps it whatever order a tool's list uses.
    /// </summary>
    private static readonly (string Key, string Name)[] States =
    {
        ("start", "启动"), ("run", "运行"), ("wait", "等待"), ("error", "错误"), ("free", "空闲"), ("end", "结束")
    };

    // The states each tool's hooks send, as ToolInstaller writes them.
    private static readonly Dictionary<string, string[]> ToolStates = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Claude"] = ["start", "run", "wait", "error", "free", "end"],
        ["Codex"] = ["start", "run", "wait", "free", "end"],
        ["Cursor"] = ["start", "run", "free", "end"],
        ["Qoder"] = ["start", "run", "free", "end"],
        ["CodeBuddy"] = ["start", "run", "wait", "free", "end"],
        ["WorkBuddy"] = ["run", "free", "end"]
    };

    /// <summary>
    /// ConvertFromString throws on text that is not a colour.
    /// </summary>
    public static SolidColorBrush ToBrush(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

    public static List<DeviceStateView> Build(bool lightUpEnabled, string? toolId)
    {
        // A null or unknown tool id gives null, so all six states are listed. The lookup ignores
        // case, so "cursor" yields start, run, free, end.
        string[]? sent = toolId != null && ToolStates.TryGetValue(toolId, out var keys) ? keys : null;
        return States.Where(s => sent == null || sent.Contains(s.Key))
            .Select(s => new DeviceStateView(s.Key, s.Name, lightUpEnabled))
            .ToList();
    }
}
