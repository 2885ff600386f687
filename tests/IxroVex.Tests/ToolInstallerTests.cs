using System.Text.Json.Nodes;
using IxroVex.Util;
using Xunit;

namespace IxroVex.Tests;

public class ToolInstallerTests
{
    /// <summary>
    /// Tools are looked for under HOME. A tool's folder there is enough to count it as installed.
    /// </summary>
    private static string Home => Environment.GetEnvironmentVariable("HOME")!;

    private static ToolInstaller.ToolInfo Detect(string name) => ToolInstaller.DetectAll().Single(t => t.Name == name);

    [Fact]
    public void ConfigureWritesHooksKeepsOtherKeysAndDetectsConfigured()
    {
        string dir = Directory.CreateDirectory(Path.Combine(Home, ".claude")).FullName;
        string path = Path.Combine(dir, "settings.json");
        // Configure must keep the model key and the Custom hook already present.
        File.WriteAllText(path, """{ "model": "opus", "hooks": { "Custom": [] } }""");
        Assert.True(Detect("Claude").IsInstalled);
        Assert.False(Detect("Claude").IsConfigured);

        Assert.Equal("Claude Hook 配置成功", ToolInstaller.Configure("Claude"));

        var root = JsonNode.Parse(File.ReadAllText(path))!;
        Assert.Equal("opus", (string?)root["model"]);
        Assert.NotNull(root["hooks"]!["Custom"]);
        // The quoted $PWD lets the shell pass the current folder as -p.
        Assert.Equal("IxroVex -t Claude -s wait -p \"$PWD\"", (string?)root["hooks"]!["PermissionRequest"]![0]!["hooks"]![0]!["command"]);
        Assert.True(Detect("Claude").IsConfigured);
    }

    [Fact]
    public void EnsureConfiguredWritesOnlyOnce()
    {
        Directory.CreateDirectory(Path.Combine(Home, ".codex"));
        // The name matches ignoring case. True means hooks were written now, and false means they
        // were already there.
        Assert.True(ToolInstaller.EnsureConfigured("codex"));
        Assert.True(File.Exists(Path.Combine(Home, ".codex", "hooks.json")));
        Assert.False(ToolInstaller.EnsureConfigured("Codex"));
    }

    [Fact]
    public void FailuresComeBackAsMessagesAndWriteNothing()
    {
        Assert.Equal("未知工具: Vim", ToolInstaller.Configure("Vim"));

        string path = Path.Combine(Directory.CreateDirectory(Path.Combine(Home, ".cursor")).FullName, "hooks.json");
        // "[1]" is JSON but not an object, so Configure reports failure and leaves the file as it
        // was.
        File.WriteAllText(path, "[1]");
        Assert.StartsWith("配置失败: ", ToolInstaller.Configure("Cursor"));
        Assert.Equal("[1]", File.ReadAllText(path));
        Assert.False(Detect("Cursor").IsConfigured);
    }

    [Fact]
    public void CatalogFollowsDetectAllAndFindsIgnoringCase()
    {
        // The catalog must list the same tools in the same order as DetectAll.
        Assert.Equal(ToolInstaller.DetectAll().Select(t => t.Name), ToolCatalog.All.Select(t => t.Id));
        Assert.Same(ToolCatalog.All[0], ToolCatalog.Find("claude"));
        Assert.Null(ToolCatalog.Find(null));
        Assert.Null(ToolCatalog.Find("Vim"));
        Directory.CreateDirectory(Path.Combine(Home, ".qoder"));
        Assert.Contains(ToolCatalog.Installed(), t => t.Id == "Qoder");
    }
}
