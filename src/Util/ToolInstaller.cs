/*
 * Detects which of six tools are present on a Windows machine and writes IxroVex hook entries into
 * each tool's JSON settings file. Detection first resolves a per-tool config directory from
 * environment variables or the user profile. A tool then counts as installed if that directory
 * exists or an executable is found on PATH, under common install roots or in the registry App
 * Paths keys, with executable lookups memoised in a static cache. A tool counts as configured when
 * the hooks object in its file mentions IxroVex. Configure dispatches by name to a per-tool writer
 * that loads the existing JSON, replaces specific event entries under hooks with groups built by
 * format-specific helpers, and saves the file; EnsureConfigured chains detection and configuration
 * so files are written only for tools that are installed and not yet configured.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Win32;

namespace IxroVex.Util
{
    public static class ToolInstaller
    {
        /// <summary>
        /// Detection result for one tool. Name is the key that Configure and EnsureConfigured match
        /// on, and ConfigPath is filled in even when the tool is not installed.
        /// </summary>
        public class ToolInfo
        {
            public string Name { get; set; } = "";
            public bool IsInstalled { get; set; }
            public bool IsConfigured { get; set; }
            public string ConfigPath { get; set; } = "";
        }

        /// <summary>
        /// Memoises ExistsExe results per executable name plus folder list for the life of the
        /// process, negative results included. A tool installed after its first lookup is therefore
        /// seen only through its config directory or in a new process. Keys ignore case, matching
        /// Windows file names.
        /// </summary>
        private static readonly Dictionary<string, bool> ExeCache = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Computed once at type initialization; BuildInstallRoots fixes the search order.
        /// </summary>
        private static readonly string[] InstallRoots = BuildInstallRoots();

        /// <summary>检测所有工具</summary>
        public static ToolInfo[] DetectAll()
        {
            // Each call re-runs every detector and rebuilds the ToolInfo objects, though
            // executable lookups hit ExeCache after the first time.
            return new ToolInfo[]
            {
                DetectClaude(), DetectCodex(), DetectCursor(), DetectQoder(), DetectCodeBuddy(), DetectWorkBuddy()
            };
        }

        private static string[] BuildInstallRoots()
        {
            var roots = new List<string>();
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string roaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string pf = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            string pfx86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            // GetFolderPath returns an empty string for a folder that can't be resolved, so each
            // root is added only when resolved. The search order is per-user Programs, Program
            // Files, Program Files (x86), then the roaming npm folder where global npm packages
            // place .cmd shims.
            if (!string.IsNullOrEmpty(local)) roots.Add(Path.Combine(local, "Programs"));
            if (!string.IsNullOrEmpty(pf)) roots.Add(pf);
            if (!string.IsNullOrEmpty(pfx86)) roots.Add(pfx86);
            if (!string.IsNullOrEmpty(roaming)) roots.Add(Path.Combine(roaming, "npm"));
            return roots.ToArray();
        }

        /// <summary>
        /// The first non-blank variable in envVars wins outright, without checking that the
        /// directory exists. Otherwise the default folder under the user profile is used if
        /// present, then each fallback in order. Failing all of these, the default is returned even
        /// if missing. Example: with .qoder-cn absent and .qoder present, the result is
        /// &lt;profile&gt;\.qoder.
        /// </summary>
        private static string ResolveConfigDir(string[] envVars, string defaultFolder, params string[] fallbackFolders)
        {
            string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

            foreach (string envVar in envVars)
            {
                string? envPath = Environment.GetEnvironmentVariable(envVar)?.Trim();
                if (!string.IsNullOrEmpty(envPath))
                    return Path.IsPathRooted(envPath) ? envPath : Path.Combine(userProfile, envPath);
            }

            string primary = Path.Combine(userProfile, defaultFolder);
            if (Directory.Exists(primary))
                return primary;

            foreach (var fallback in fallbackFolders)
            {
                string fallbackPath = Path.Combine(userProfile, fallback);
                if (Directory.Exists(fallbackPath))
                    return fallbackPath;
            }

            // Returning the default rather than null keeps the Detect and Configure methods in
            // step: both call this with identical arguments and must land on the same file.
            return primary;
        }

        private static bool ExistsExe(string exeName, params string[] installFolders)
        {
            // Example key: ExistsExe("Cursor.exe", new[] { "cursor", "Cursor" }) caches under
            // Cursor.exe|cursor|Cursor. A call with no folders, such as ExistsExe("claude.exe"),
            // caches under claude.exe| with a trailing separator.
            string cacheKey = exeName + "|" + string.Join("|", installFolders);
            if (ExeCache.TryGetValue(cacheKey, out bool cached))
                return cached;

            // The searches short-circuit in this order: PATH, then the fixed install roots, then
            // the registry.
            bool found = SearchExeInPath(exeName)
                || SearchExeInInstallRoots(exeName, installFolders)
                || SearchExeInAppPaths(exeName);

            ExeCache[cacheKey] = found;
            return found;
        }

        private static bool SearchExeInPath(string exeName)
        {
            // The process Path can differ from the persisted user and machine values, so all three
            // are scanned. A directory listed in several of them is simply checked more than once.
            string?[] sources = {
                Environment.GetEnvironmentVariable("Path"),
                Environment.GetEnvironmentVariable("Path", EnvironmentVariableTarget.User),
                Environment.GetEnvironmentVariable("Path", EnvironmentVariableTarget.Machine)
            };

            foreach (string? source in sources)
            {
                if (string.IsNullOrEmpty(source)) continue;
                string[] segments = source.Split(';', StringSplitOptions.RemoveEmptyEntries);
                foreach (string seg in segments)
                {
                    // PATH entries may be padded or quoted. Path.Combine or File.Exists can throw
                    // on a malformed segment, and the catch skips only that segment.
                    try { if (File.Exists(Path.Combine(seg.Trim().Trim('"'), exeName))) return true; }
                    catch { }
                }
            }
            return false;
        }

        private static bool SearchExeInInstallRoots(string exeName, string[] installFolders)
        {
            foreach (string root in InstallRoots)
            {
                try
                {
                    // The executable is accepted either directly in a root or in one of the
                    // tool-specific subfolders, e.g. <LocalAppData>\Programs\cursor\Cursor.exe.
                    // Deeper nesting is not searched.
                    if (File.Exists(Path.Combine(root, exeName))) return true;
                    foreach (string folder in installFolders)
                        if (File.Exists(Path.Combine(root, folder, exeName))) return true;
                }
                catch { }
            }
            return false;
        }

        private static bool SearchExeInAppPaths(string exeName)
        {
            // Both the native and the WOW6432Node view are queried under both the current-user and
            // local-machine hives, four lookups in all.
            string[] regPaths = { @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\",
                                  @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\App Paths\" };

            foreach (var hive in new[] { Registry.CurrentUser, Registry.LocalMachine })
                foreach (string path in regPaths)
                {
                    try
                    {
                        using var key = hive.OpenSubKey(path + exeName);
                        // The key's default (unnamed) value holds the registered executable path.
                        // It counts only when that file still exists, and any registry or IO
                        // exception moves on to the next location.
                        if (key?.GetValue(null) is string exePath && File.Exists(exePath.Trim('"'))) return true;
                    }
                    catch { }
                }
            return false;
        }

        private static ToolInfo DetectClaude()
        {
            string configDir = ResolveConfigDir(new[] { "CLAUDE_CONFIG_DIR" }, ".claude");
            string configPath = Path.Combine(configDir, "settings.json");
            // The tool counts as installed if its config directory exists, even with no
            // executable. The .cmd names cover npm-style shims on PATH or in the npm root.
            bool installed = Directory.Exists(configDir) || ExistsExe("claude.exe") || ExistsExe("claude.cmd");
            // A tool is only configured once it is installed and the file mentions IxroVex
            // anywhere under "hooks".
            bool configured = installed && File.Exists(configPath) && CheckHooks(configPath, "hooks");
            return new ToolInfo { Name = "Claude", IsInstalled = installed, IsConfigured = configured, ConfigPath = configPath };
        }

        private static ToolInfo DetectCursor()
        {
            string configDir = ResolveConfigDir(Array.Empty<string>(), ".cursor");
            string configPath = Path.Combine(configDir, "hooks.json");
            bool installed = Directory.Exists(configDir) || ExistsExe("Cursor.exe", new[] { "cursor", "Cursor" }) || ExistsExe("cursor.cmd");
            // Here IsConfigured comes from the hooks file alone, without the installed check the
            // other detectors apply, so it can be true while IsInstalled is false.
            bool configured = File.Exists(configPath) && CheckHooks(configPath, "hooks");
            return new ToolInfo { Name = "Cursor", IsInstalled = installed, IsConfigured = configured, ConfigPath = configPath };
        }

        private static ToolInfo DetectQoder()
        {
            string configDir = ResolveConfigDir(Array.Empty<string>(), ".qoder-cn", ".qoder");
            string configPath = Path.Combine(configDir, "settings.json");
            // Three executable names are tried, each with its own install subfolder; the config
            // directory prefers .qoder-cn and falls back to .qoder.
            bool installed = Directory.Exists(configDir) || ExistsExe("QoderCN.exe", new[] { "QoderCN" }) || ExistsExe("Qoder.exe", new[] { "Qoder" }) || ExistsExe("Qoder CN IDE.exe", new[] { "Qoder CN IDE" });
            bool configured = installed && File.Exists(configPath) && CheckHooks(configPath, "hooks");
            return new ToolInfo { Name = "Qoder", IsInstalled = installed, IsConfigured = configured, ConfigPath = configPath };
        }

        private static ToolInfo DetectCodeBuddy()
        {
            string configDir = ResolveConfigDir(new[] { "CODEBUDDY_CONFIG_DIR" }, ".codebuddy", ".codebuddycn");
            string configPath = Path.Combine(configDir, "settings.json");
            bool installed = Directory.Exists(configDir) || ExistsExe("CodeBuddy.exe", new[] { "CodeBuddy" }) || ExistsExe("CodeBuddy CN.exe", new[] { "CodeBuddy CN" }) || ExistsExe("codebuddy.cmd");
            bool configured = installed && File.Exists(configPath) && CheckHooks(configPath, "hooks");
            return new ToolInfo { Name = "CodeBuddy", IsInstalled = installed, IsConfigured = configured, ConfigPath = configPath };
        }

        private static ToolInfo DetectWorkBuddy()
        {
            // WORKBUDDY_CONFIG_DIR is checked before CODEBUDDY_CONFIG_DIR. When only the latter is
            // set, this resolves to the same directory DetectCodeBuddy uses.
            string configDir = ResolveConfigDir(new[] { "WORKBUDDY_CONFIG_DIR", "CODEBUDDY_CONFIG_DIR" }, ".workbuddy");
            string configPath = Path.Combine(configDir, "settings.json");
            bool installed = Directory.Exists(configDir) || ExistsExe("WorkBuddy.exe", new[] { "WorkBuddy" }) || ExistsExe("workbuddy.cmd");
            bool configured = installed && File.Exists(configPath) && CheckHooks(configPath, "hooks");
            return new ToolInfo { Name = "WorkBuddy", IsInstalled = installed, IsConfigured = configured, ConfigPath = configPath };
        }

        private static ToolInfo DetectCodex()
        {
            string configDir = ResolveConfigDir(new[] { "CODEX_HOME" }, ".codex");
            string configPath = Path.Combine(configDir, "hooks.json");
            bool installed = Directory.Exists(configDir) || ExistsExe("codex.exe") || ExistsExe("codex.cmd");
            bool configured = installed && File.Exists(configPath) && CheckHooks(configPath, "hooks");
            return new ToolInfo { Name = "Codex", IsInstalled = installed, IsConfigured = configured, ConfigPath = configPath };
        }

        /// <summary>
        /// Dispatches on the exact, case-sensitive tool name and returns a message instead of
        /// throwing. Success strings end in 配置成功, and unknown names give 未知工具. An exception from
        /// file IO or JSON parsing becomes a 配置失败 message, and the file stays untouched when the
        /// failure comes before SaveJson.
        /// </summary>
        public static string Configure(string toolName)
        {
            try
            {
                return toolName switch
                {
                    "Claude" => ConfigureClaude(),
                    "Cursor" => ConfigureCursor(),
                    "Qoder" => ConfigureQoder(),
                    "CodeBuddy" => ConfigureCodeBuddy(),
                    "WorkBuddy" => ConfigureWorkBuddy(),
                    "Codex" => ConfigureCodex(),
                    _ => "未知工具: " + toolName
                };
            }
            catch (Exception ex) { return "配置失败: " + ex.Message; }
        }

        /// <summary>尝试为单个工具自动写入 Hook 配置（仅当已安装且未配置时写入）</summary>
        /// <param name="toolId">工具标识（如 Claude / Codex）</param>
        /// <returns>是否实际写入了配置</returns>
        public static bool EnsureConfigured(string toolId)
        {
            if (string.IsNullOrEmpty(toolId)) return false;
            // The lookup ignores case, and the canonical Name is what reaches Configure's
            // case-sensitive switch, so a toolId of "codex" still configures Codex.
            var info = DetectAll().FirstOrDefault(t => string.Equals(t.Name, toolId, StringComparison.OrdinalIgnoreCase));
            // Nothing is written for tools that are absent or already carry a IxroVex hook, so
            // repeated calls are idempotent.
            if (info == null || !info.IsInstalled || info.IsConfigured) return false;
            string result = Configure(info.Name);
            // Success is recognised by the suffix that every ConfigureX message shares. The 未知工具
            // and 配置失败 messages lack it, so they yield false.
            bool ok = result.EndsWith("配置成功", StringComparison.Ordinal);
            Logger.WriteLog($"[工具配置] 自动写入 {info.Name} Hook: {result}");
            return ok;
        }

        /// <summary>
        /// $PWD is written literally into the JSON for the hook's shell to expand when the hook
        /// runs; C# interpolation fills in only the tool name and state.
        /// </summary>
        private static string Cmd(string toolName, string state) => $"IxroVex -t {toolName} -s {state} -p \"$PWD\"";
        /// <summary>
        /// Unlike Cmd, this and CodexCmd pass no -p argument.
        /// </summary>
        private static string WorkBuddyCmd(string state) => $"IxroVex -t WorkBuddy -s {state}";
        private static string CodexCmd(string state) => $"IxroVex -t Codex -s {state}";

        private static string ConfigureClaude()
        {
            string configDir = ResolveConfigDir(new[] { "CLAUDE_CONFIG_DIR" }, ".claude");
            // Creating the directory first lets SaveJson succeed when the tool was found only by
            // its executable.
            Directory.CreateDirectory(configDir);
            string configPath = Path.Combine(configDir, "settings.json");
            // Existing settings are loaded so that keys other than the replaced hook events
            // survive the rewrite.
            var root = LoadJson(configPath);

            // A missing or non-object hooks value starts fresh. Each event assigned below is
            // overwritten wholesale, dropping any other hooks under that event, while events not
            // listed here are kept.
            var hooks = root["hooks"] as JsonObject ?? new JsonObject();
            // Claude 启动时上报当前 cwd
            hooks["SessionStart"] = ClaudeHookGroup(".*", Cmd("Claude", "start"), async: true, timeoutMs: 2000, name: "会话启动");
            hooks["SessionEnd"] = ClaudeHookGroup(".*", Cmd("Claude", "end"));
            hooks["UserPromptSubmit"] = ClaudeHookGroup(".*", Cmd("Claude", "run"));
            // The matcher is a pattern over tool names. Here shell and file-editing tools report
            // run before they execute, while PostToolUse fires only for edits.
            hooks["PreToolUse"] = ClaudeHookGroup("bash|Edit|Write", Cmd("Claude", "run"));
            // Permission requests report wait, a normal stop reports free and a failed stop
            // reports error.
            hooks["PermissionRequest"] = ClaudeHookGroup(".*", Cmd("Claude", "wait"));
            hooks["PostToolUse"] = ClaudeHookGroup("Edit|Write", Cmd("Claude", "run"));
            hooks["Stop"] = ClaudeHookGroup(".*", Cmd("Claude", "free"));
            hooks["StopFailure"] = ClaudeHookGroup(".*", Cmd("Claude", "error"));

            root["hooks"] = hooks;
            SaveJson(configPath, root);
            return "Claude Hook 配置成功";
        }

        private static string ConfigureCursor()
        {
            string configDir = ResolveConfigDir(Array.Empty<string>(), ".cursor");
            Directory.CreateDirectory(configDir);
            string configPath = Path.Combine(configDir, "hooks.json");
            var root = LoadJson(configPath);

            // hooks.json carries a top-level version field, set to 1 on every write.
            root["version"] = 1;
            var hooks = root["hooks"] as JsonObject ?? new JsonObject();
            hooks["sessionStart"] = CursorHookGroup(Cmd("Cursor", "start"));
            hooks["sessionEnd"] = CursorHookGroup(Cmd("Cursor", "end"));
            hooks["beforeSubmitPrompt"] = CursorHookGroup(Cmd("Cursor", "run"));
            // In this flat format the matcher sits on the hook entry itself, not on a wrapping
            // group.
            hooks["preToolUse"] = CursorHookGroup(Cmd("Cursor", "run"), "Shell|Write|Edit");
            hooks["postToolUse"] = CursorHookGroup(Cmd("Cursor", "run"), "Write|Edit");
            hooks["stop"] = CursorHookGroup(Cmd("Cursor", "free"));

            root["hooks"] = hooks;
            SaveJson(configPath, root);
            return "Cursor Hook 配置成功";
        }

        private static string ConfigureQoder()
        {
            string configDir = ResolveConfigDir(Array.Empty<string>(), ".qoder-cn", ".qoder");
            Directory.CreateDirectory(configDir);
            string configPath = Path.Combine(configDir, "settings.json");
            var root = LoadJson(configPath);

            var hooks = root["hooks"] as JsonObject ?? new JsonObject();
            // Each entry gets QoderHookGroup's default timeout of 60.
            hooks["SessionStart"] = QoderHookGroup(".*", Cmd("Qoder", "start"));
            hooks["SessionEnd"] = QoderHookGroup(".*", Cmd("Qoder", "end"));
            hooks["UserPromptSubmit"] = QoderHookGroup(".*", Cmd("Qoder", "run"));
            hooks["PreToolUse"] = QoderHookGroup("Bash|Write|Edit", Cmd("Qoder", "run"));
            hooks["PostToolUse"] = QoderHookGroup("Write|Edit", Cmd("Qoder", "run"));
            hooks["Stop"] = QoderHookGroup(".*", Cmd("Qoder", "free"));

            root["hooks"] = hooks;
            SaveJson(configPath, root);
            return "Qoder Hook 配置成功";
        }

        private static string ConfigureCodeBuddy()
        {
            string configDir = ResolveConfigDir(new[] { "CODEBUDDY_CONFIG_DIR" }, ".codebuddy", ".codebuddycn");
            Directory.CreateDirectory(configDir);
            string configPath = Path.Combine(configDir, "settings.json");
            var root = LoadJson(configPath);

            var hooks = root["hooks"] as JsonObject ?? new JsonObject();
            // Same group shape as ConfigureClaude, with SessionStart async and a 2000 timeoutMs;
            // here PreToolUse and PostToolUse match every tool.
            hooks["SessionStart"] = ClaudeHookGroup(".*", Cmd("CodeBuddy", "start"), true, 2000, "会话启动");
            hooks["SessionEnd"] = ClaudeHookGroup(".*", Cmd("CodeBuddy", "end"));
            hooks["UserPromptSubmit"] = ClaudeHookGroup(".*", Cmd("CodeBuddy", "run"));
            hooks["PreToolUse"] = ClaudeHookGroup(".*", Cmd("CodeBuddy", "run"));
            hooks["PostToolUse"] = ClaudeHookGroup(".*", Cmd("CodeBuddy", "run"));
            // Waiting is reported through Notification events whose matcher selects the permission
            // and idle prompts, with no PermissionRequest entry.
            hooks["Notification"] = ClaudeHookGroup("permission_prompt|idle_prompt", Cmd("CodeBuddy", "wait"));
            hooks["Stop"] = ClaudeHookGroup(".*", Cmd("CodeBuddy", "free"));

            root["hooks"] = hooks;
            SaveJson(configPath, root);
            return "CodeBuddy Hook 配置成功";
        }

        private static string ConfigureWorkBuddy()
        {
            string configDir = ResolveConfigDir(new[] { "WORKBUDDY_CONFIG_DIR", "CODEBUDDY_CONFIG_DIR" }, ".workbuddy");
            Directory.CreateDirectory(configDir);
            string configPath = Path.Combine(configDir, "settings.json");
            var root = LoadJson(configPath);

            var hooks = root["hooks"] as JsonObject ?? new JsonObject();
            // These entries name no shell and their commands carry no -p argument.
            hooks["SessionStart"] = WorkBuddyHookGroup(".*", WorkBuddyCmd("run"), true, 2000, "会话启动");
            hooks["SessionEnd"] = WorkBuddyHookGroup(".*", WorkBuddyCmd("end"));
            hooks["UserPromptSubmit"] = WorkBuddyHookGroup(".*", WorkBuddyCmd("run"));
            hooks["PreToolUse"] = WorkBuddyHookGroup(".*", WorkBuddyCmd("run"));
            hooks["PostToolUse"] = WorkBuddyHookGroup(".*", WorkBuddyCmd("run"));
            hooks["Stop"] = WorkBuddyHookGroup(".*", WorkBuddyCmd("free"));

            root["hooks"] = hooks;
            SaveJson(configPath, root);
            return "WorkBuddy Hook 配置成功";
        }

        private static string ConfigureCodex()
        {
            string configDir = ResolveConfigDir(new[] { "CODEX_HOME" }, ".codex");
            Directory.CreateDirectory(configDir);
            string configPath = Path.Combine(configDir, "hooks.json");
            var root = LoadJson(configPath);

            var hooks = root["hooks"] as JsonObject ?? new JsonObject();
            // Only SessionStart and PostToolUse set a matcher; the other events are written
            // without one. Every hook gets CodexHookGroup's default timeout of 5, and all but
            // SessionEnd are async.
            hooks["SessionStart"] = CodexHookGroup(CodexCmd("start"), matcher: "startup|resume", async: true, statusMessage: "会话启动灯效");
            hooks["SessionEnd"] = CodexHookGroup(CodexCmd("end"), async: false);
            hooks["UserPromptSubmit"] = CodexHookGroup(CodexCmd("run"), async: true);
            hooks["PostToolUse"] = CodexHookGroup(CodexCmd("run"), matcher: "Bash|apply_patch", async: true);
            hooks["PermissionRequest"] = CodexHookGroup(CodexCmd("wait"), async: true);
            hooks["Stop"] = CodexHookGroup(CodexCmd("free"), async: true);

            root["hooks"] = hooks;
            SaveJson(configPath, root);
            return "Codex Hook 配置成功";
        }

        /// <summary>构建 Claude Code / CodeBuddy 格式的 Hook 组（type/shell/command 结构）</summary>
        private static JsonArray ClaudeHookGroup(string matcher, string command, bool async = false, int? timeoutMs = null, string? name = null)
        {
            // Produces [{ matcher, hooks: [{ type, shell, command, name?, timeoutMs?, async? }]
            // }]. Optional keys are omitted rather than written as null or false.
            var hook = new JsonObject { ["type"] = "command", ["shell"] = "powershell", ["command"] = command };
            if (name != null) hook["name"] = name;
            if (timeoutMs.HasValue) hook["timeoutMs"] = timeoutMs.Value;
            if (async) hook["async"] = true;
            var group = new JsonObject { ["matcher"] = matcher, ["hooks"] = new JsonArray(hook) };
            return new JsonArray(group);
        }

        /// <summary>构建 WorkBuddy 格式的 Hook 组（type/command 结构，不指定 shell）</summary>
        private static JsonArray WorkBuddyHookGroup(string matcher, string command, bool async = false, int? timeoutMs = null, string? name = null)
        {
            // Same shape as ClaudeHookGroup minus the shell key.
            var hook = new JsonObject { ["type"] = "command", ["command"] = command };
            if (name != null) hook["name"] = name;
            if (timeoutMs.HasValue) hook["timeoutMs"] = timeoutMs.Value;
            if (async) hook["async"] = true;
            var group = new JsonObject { ["matcher"] = matcher, ["hooks"] = new JsonArray(hook) };
            return new JsonArray(group);
        }

        /// <summary>Codex command hook 结构：matcher 可选，仅在传入时写入 Hook 组。</summary>
        private static JsonArray CodexHookGroup(string command, string? matcher = null, bool async = false, int timeout = 5, string? statusMessage = null)
        {
            var hook = new JsonObject { ["type"] = "command", ["command"] = command };
            if (statusMessage != null) hook["statusMessage"] = statusMessage;
            // timeout is always written, 5 unless the caller passes another value, and the group's
            // matcher key is omitted when null.
            hook["timeout"] = timeout;
            if (async) hook["async"] = true;
            var group = new JsonObject();
            if (matcher != null) group["matcher"] = matcher;
            group["hooks"] = new JsonArray(hook);
            return new JsonArray(group);
        }

        /// <summary>Cursor 格式的 Hook（command/matcher）</summary>
        private static JsonArray CursorHookGroup(string command, string? matcher = null)
        {
            // Returns a flat array holding one hook object, with no nested hooks list.
            var hook = new JsonObject { ["command"] = command };
            if (matcher != null) hook["matcher"] = matcher;
            return new JsonArray(hook);
        }

        /// <summary>Qoder 格式的 Hook（type/command/timeout）</summary>
        private static JsonArray QoderHookGroup(string matcher, string command, int timeout = 60)
        {
            // Produces [{ matcher, hooks: [{ type, command, timeout }] }], with timeout always
            // present.
            var hook = new JsonObject { ["type"] = "command", ["command"] = command, ["timeout"] = timeout };
            var group = new JsonObject { ["matcher"] = matcher, ["hooks"] = new JsonArray(hook) };
            return new JsonArray(group);
        }

        private static JsonObject LoadJson(string path)
        {
            if (File.Exists(path))
            {
                // A file holding JSON null yields an empty object, so only the new hooks get
                // written. Malformed JSON throws JsonException and a non-object root throws from
                // AsObject, both before anything is written, and Configure reports them as 配置失败.
                var node = JsonNode.Parse(File.ReadAllText(path))?.AsObject();
                return node ?? new JsonObject();
            }
            return new JsonObject();
        }

        private static void SaveJson(string path, JsonObject obj)
        {
            var options = new JsonSerializerOptions { WriteIndented = true };
            // The file is replaced in full with indented output, so the previous layout and
            // whitespace are not kept.
            File.WriteAllText(path, obj.ToJsonString(options));
            Logger.WriteLog($"[工具配置] 已写入 {path}");
        }

        private static bool CheckHooks(string configPath, string hooksKey)
        {
            try
            {
                // Any read or parse failure, or a hooks value that isn't an object, counts as not
                // configured. A corrupt settings file therefore leads EnsureConfigured to attempt
                // Configure, which then reports the parse failure.
                var hooks = JsonNode.Parse(File.ReadAllText(configPath))?[hooksKey] as JsonObject;
                if (hooks == null) return false;
                foreach (var kvp in hooks)
                {
                    // A case-insensitive substring match on each event's serialized JSON. Any
                    // command text containing "ixrovex" counts, whatever its state or arguments.
                    if ((kvp.Value?.ToJsonString() ?? "").Contains("ixrovex", StringComparison.OrdinalIgnoreCase))
                        return true;
                }
                return false;
            }
            catch { return false; }
        }
    }
}
