using System.Windows;
using IxroVex.Util;

namespace IxroVex;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        // A hook call (IxroVex -t <tool> -s <state> -p <folder>) lights the bound lamps and exits
        // without a window.
        if (HookCommand.TryRun(e.Args))
        {
            Shutdown();
            return;
        }
        new MainWindow().Show();
    }
}
