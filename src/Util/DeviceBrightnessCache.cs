using System;
using System.Collections.Generic;

namespace IxroVex.Util;

/// <summary>The last brightness (0..255) known for each lamp, by device id, else by port.</summary>
public static class DeviceBrightnessCache
{
    private static readonly Dictionary<string, byte> Brightness = new(StringComparer.OrdinalIgnoreCase);

    public static void Set(string? deviceId, string portName, byte raw)
    {
        lock (Brightness) Brightness[string.IsNullOrEmpty(deviceId) ? portName : deviceId] = raw;
    }

    /// <summary>The inverse of the page's percent-to-raw rounding: 76 gives 30, 255 gives 100.</summary>
    public static int ToPercent(byte raw) => (int)Math.Round(raw * 100 / 255.0);
}
