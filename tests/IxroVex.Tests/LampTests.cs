using System.Text.Json.Nodes;
using IxroVex.Util;
using Xunit;

namespace IxroVex.Tests;

public class LampTests
{
    [Fact]
    public void BrightnessIsReadBackAndStatesReachTheLamp()
    {
        using var lamp = new FakeLamp.FakeLamp(TextWriter.Null);
        var util = new WS2812Util();
        // 76 raw is 30 percent of 255. GetBrightness gives back the raw byte.
        util.SetBrightness(lamp.PortName, 76);
        Assert.Equal((byte)76, util.GetBrightness(lamp.PortName));
        util.Wait(lamp.PortName);
        Assert.Equal("wait", lamp.State);
    }

    [Fact]
    public void MissingPortGivesNullBrightnessAndFailingStates()
    {
        var util = new WS2812Util();
        // An unopenable port gives null brightness, while a state command throws.
        Assert.Null(util.GetBrightness("/dev/ixrovex-none"));
        Assert.ThrowsAny<Exception>(() => util.Run("/dev/ixrovex-none"));
    }

    [Fact]
    public void HookCallLightsOnlyTheLampBoundToThatToolAndFolder()
    {
        using var lamp = new FakeLamp.FakeLamp(TextWriter.Null);
        string folder = Directory.CreateTempSubdirectory("ixrovex-project").FullName;
        var config = new AppConfig();
        config.Devices.Add(new SavedDevice { PortName = lamp.PortName, ToolName = "Claude", ProjectPath = folder });
        // Saved to the shared config file so HookCommand sees this binding.
        ConfigUtil.Save(config);

        // The command line exactly as the Claude hook runs it, with $PWD expanded.
        Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("HOME")!, ".claude"));
        ToolInstaller.Configure("Claude");
        var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("HOME")!, ".claude", "settings.json")))!;
        string command = (string)settings["hooks"]!["UserPromptSubmit"]![0]!["hooks"]![0]!["command"]!;
        // Split drops the program name. The folder is upper-cased and gets a trailing slash, so
        // the folder binding must match ignoring case and a trailing separator.
        string[] Args(string cmd) => cmd.Replace("\"$PWD\"", folder.ToUpperInvariant() + "/").Split(' ')[1..];

        Assert.True(HookCommand.TryRun(Args(command)));
        Assert.Equal("run", lamp.State);

        // Both return true as hook calls, but another folder or another tool leaves the lamp
        // alone.
        Assert.True(HookCommand.TryRun(["-t", "Claude", "-s", "error", "-p", folder + "-other"]));
        Assert.True(HookCommand.TryRun(["-t", "Codex", "-s", "error"]));
        Assert.Equal("run", lamp.State);

        // Without -p (WorkBuddy and Codex hooks) the folder binding does not filter.
        Assert.True(HookCommand.TryRun(["-t", "claude", "-s", "free"]));
        // A lower-case tool name still reaches the lamp bound to Claude.
        Assert.Equal("free", lamp.State);
    }

    [Fact]
    public void OtherStartsAndUnknownStatesAreNotSent()
    {
        // No arguments, or no -s, is not a hook call, so TryRun returns false.
        Assert.False(HookCommand.TryRun([]));
        Assert.False(HookCommand.TryRun(["-t", "Claude"]));

        Logger.ClearLogs();
        // An unknown state still counts as a hook call and is only logged.
        Assert.True(HookCommand.TryRun(["-t", "Claude", "-s", "dance"]));
        Assert.Contains(Logger.GetLogs(), line => line.EndsWith("Claude 未知状态: dance"));
    }
}
