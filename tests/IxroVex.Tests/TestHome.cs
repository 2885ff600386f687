using System.Runtime.CompilerServices;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace IxroVex.Tests;

internal static class TestHome
{
    /// <summary>Points HOME, and so the tools' folders and %APPDATA%, at a temp folder.</summary>
    [ModuleInitializer]
    internal static void Init()
    {
        string home = Directory.CreateTempSubdirectory("ixrovex-home").FullName;
        Environment.SetEnvironmentVariable("HOME", home);
        foreach (string name in new[] { "XDG_CONFIG_HOME", "XDG_DATA_HOME", "CLAUDE_CONFIG_DIR", "CODEBUDDY_CONFIG_DIR", "WORKBUDDY_CONFIG_DIR", "CODEX_HOME" })
            Environment.SetEnvironmentVariable(name, null);
    }
}
