using IxroVex.Util;
using Xunit;

namespace IxroVex.Tests;

public class LoggerAndConfigTests
{
    [Fact]
    public void LogLinesAreRaisedKeptAndCleared()
    {
        string? raised = null;
        bool cleared = false;
        Action<string> onLine = line => raised = line;
        Action onClear = () => cleared = true;
        // The events are static, so the handlers are removed in finally to keep them out of later
        // tests.
        Logger.LogUpdated += onLine;
        Logger.LogCleared += onClear;
        try
        {
            Logger.WriteLog("灯已连接");
            // Each kept line ends with "] " and then the message.
            Assert.EndsWith("] 灯已连接", raised);
            Assert.Contains(raised, Logger.GetLogs());

            Logger.ClearLogs();
            Assert.True(cleared);
            Assert.Empty(Logger.GetLogs());
        }
        finally
        {
            Logger.LogUpdated -= onLine;
            Logger.LogCleared -= onClear;
        }
    }

    [Fact]
    public void SavedBindingIsFoundByIdElseByPort()
    {
        // With the file gone, Load takes its missing-file path.
        File.Delete(Path.Combine(ConfigUtil.DataFolder, "config.json"));
        Assert.Empty(ConfigUtil.Load().Devices);

        var config = new AppConfig();
        config.Devices.Add(new SavedDevice { PortName = "COM3", DeviceId = "A1", ToolName = "Claude", ProjectPath = @"C:\work" });
        config.Devices.Add(new SavedDevice { PortName = "COM4", ToolName = "Codex" });
        ConfigUtil.Save(config);
        var devices = ConfigUtil.Load().Devices;

        // The lamp with an id is found on whatever port it now sits.
        Assert.Equal(@"C:\work", ConfigUtil.FindByDevice(devices, "A1", "COM9")?.ProjectPath);
        // An unknown id does not fall back to the port, even when that port is saved.
        Assert.Null(ConfigUtil.FindByDevice(devices, "B2", "COM3"));
        Assert.Equal("Codex", ConfigUtil.FindByDevice(devices, null, "com4")?.ToolName);
    }

    [Fact]
    public void PercentIsTheInverseOfThePagesRawRounding()
    {
        for (int percent = 0; percent <= 100; percent += 10)
        {
            // percent × 2.55, rounded half to even. 30 gives 76.5, which rounds to 76, and
            // ToPercent(76) must give 30 back.
            byte raw = (byte)Math.Round(percent / 100.0 * 255.0);
            Assert.Equal(percent, DeviceBrightnessCache.ToPercent(raw));
        }
        Assert.Equal(30, DeviceBrightnessCache.ToPercent(76));
    }
}
