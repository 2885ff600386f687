using System;
using System.Collections.Generic;
using System.Linq;

namespace IxroVex.Util;

public class ToolDefinition
{
    public string Id { get; init; } = "";
    public string DisplayName { get; init; } = "";
    /// <summary>
    /// Each Id needs an Assets image of the same name.
    /// </summary>
    public string Icon => $"pack://application:,,,/Assets/{Id}.png";
}

/// <summary>The AI tools a lamp can be bound to, in the order of ToolInstaller.DetectAll.</summary>
public static class ToolCatalog
{
    public static readonly ToolDefinition[] All =
    {
        new() { Id = "Claude", DisplayName = "Claude Code" },
        new() { Id = "Codex", DisplayName = "Codex" },
        new() { Id = "Cursor", DisplayName = "Cursor" },
        new() { Id = "Qoder", DisplayName = "Qoder" },
        new() { Id = "CodeBuddy", DisplayName = "CodeBuddy" },
        new() { Id = "WorkBuddy", DisplayName = "WorkBuddy" }
    };

    /// <summary>
    /// A null id gives null. Ids match ignoring case.
    /// </summary>
    public static ToolDefinition? Find(string? id) =>
        id == null ? null : All.FirstOrDefault(t => string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Relies on every name DetectAll returns having an entry in All.
    /// </summary>
    public static IEnumerable<ToolDefinition> Installed() =>
        ToolInstaller.DetectAll().Where(t => t.IsInstalled).Select(t => Find(t.Name)!);
}
