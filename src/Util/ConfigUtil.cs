using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace IxroVex.Util;

public class SavedDevice
{
    public string PortName { get; set; } = "";
    public string? DeviceId { get; set; }
    public string? ProductType { get; set; }
    public string? ProtocolVersion { get; set; }
    public string? FirmwareVersion { get; set; }
    public string? ToolName { get; set; }
    public string? ProjectPath { get; set; }
    public bool ToolUnboundByUser { get; set; }
}

public class AppConfig
{
    public List<SavedDevice> Devices { get; set; } = new();
}

/// <summary>The lamps' bindings, kept in %APPDATA%\IxroVex\config.json.</summary>
public static class ConfigUtil
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    public static string DataFolder =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "IxroVex");

    private static string ConfigPath => Path.Combine(DataFolder, "config.json");

    public static AppConfig Load()
    {
        // A missing file or a file holding JSON null gives an empty config. Malformed JSON throws
        // out of Load.
        if (!File.Exists(ConfigPath)) return new AppConfig();
        return JsonSerializer.Deserialize<AppConfig>(File.ReadAllText(ConfigPath)) ?? new AppConfig();
    }

    public static void Save(AppConfig config)
    {
        // Needed on the first save, when the folder does not exist yet.
        Directory.CreateDirectory(DataFolder);
        File.WriteAllText(ConfigPath, JsonSerializer.Serialize(config, JsonOptions));
    }

    /// <summary>A device with an id is found by that id; one without by its port.</summary>
    public static SavedDevice? FindByDevice(List<SavedDevice> devices, string? deviceId, string portName)
    {
        // With an id, only an exact, case-sensitive id match counts and the port is ignored.
        // Without one, the port matches ignoring case, so "com4" finds "COM4". The first match
        // wins.
        return string.IsNullOrEmpty(deviceId)
            ? devices.FirstOrDefault(d => string.Equals(d.PortName, portName, StringComparison.OrdinalIgnoreCase))
            : devices.FirstOrDefault(d => d.DeviceId == deviceId);
    }
}
