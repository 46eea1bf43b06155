// Stand-in for Squirrel.Windows, which the NuGet registry here does not serve: only the members Program.cs calls.
// With no Windows shell, a Start Menu shortcut is a plain file "<App>.lnk" in "Start Menu" under the
// local application data folder, holding the full path of the target exe in the wrapper's own folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Squirrel
{
    public enum ShortcutLocation { StartMenu }

    public class UpdateManager : IDisposable
    {
        /// <summary>
        /// The path is ignored here; Squirrel's UpdateManager uses it to find the release files.
        /// </summary>
        public UpdateManager(string urlOrPath) { }

        static string ShortcutPath(string exeName) => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            "Start Menu", Path.GetFileNameWithoutExtension(exeName) + ".lnk");

        public void CreateShortcutsForExecutable(string exeName, ShortcutLocation locations, bool updateOnly, string programArguments, string icon)
        {
            string shortcut = ShortcutPath(exeName);
            if (updateOnly && !File.Exists(shortcut))
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(shortcut));
            File.WriteAllText(shortcut, Path.Combine(AppContext.BaseDirectory, exeName));
        }

        public void RemoveShortcutsForExecutable(string exeName, ShortcutLocation locations) => File.Delete(ShortcutPath(exeName));

        public void Dispose() { }
    }

    public static class SquirrelAwareApp
    {
        public static void HandleEvents(Action<Version> onInitialInstall = null, Action<Version> onAppUpdate = null,
            Action<Version> onAppUninstall = null, Action onFirstRun = null, string[] arguments = null)
        {
            arguments ??= Environment.GetCommandLineArgs().Skip(1).ToArray();
            if (arguments.Length > 0 && arguments[0].Equals("--squirrel-firstrun", StringComparison.OrdinalIgnoreCase))
            {
                onFirstRun?.Invoke();
                return;
            }
            var events = new Dictionary<string, Action<Version>>(StringComparer.OrdinalIgnoreCase)
            {
                ["--squirrel-install"] = onInitialInstall,
                ["--squirrel-updated"] = onAppUpdate,
                ["--squirrel-uninstall"] = onAppUninstall,
            };
            if (arguments.Length > 1 && events.TryGetValue(arguments[0], out var handler))
            {
                handler?.Invoke(Version.Parse(arguments[1]));
                Environment.Exit(0);
            }
        }
    }
}
