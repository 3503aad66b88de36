/*
 * Checks the tray application from outside: the menu an unconfigured start offers and how Exit
 * ends it, and that a second instance of the built program exits while the first still runs.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace dalnotia.Tests
{
    public class StartTests
    {
        [Fact]
        public void TrayMenuWithoutSettingsOffersOnlySettingsAndExitAndExitEndsIt()
        {
            Ui.Run(() =>
            {
                // Removes all settings; false means no error is raised when the key is already
                // gone.
                Registry.CurrentUser.DeleteSubKeyTree(ConfigConstants.RegistryPath, false);
                var context = new TordalorApplicationContext();
                NotifyIcon icon = Ui.TrayIcon(context);
                ToolStripItemCollection items = icon.ContextMenuStrip.Items;

                Assert.True(icon.Visible);
                // Without settings only Settings and Exit are enabled; the two empty texts are the
                // separators.
                Assert.Equal(new[] { "Настройка", "", "Старт", "Стоп", "", "Выход" }, items.Cast<ToolStripItem>().Select(i => i.Text));
                Assert.Equal(new[] { true, false, false, true }, new[] { "ConfigMenuItem", "StartMenuItem", "StopMenuItem", "CloseMenuItem" }.Select(n => items[n].Enabled));

                bool ended = false;
                // The handler shows that Exit ends the application context, and the icon is hidden
                // on the way out.
                context.ThreadExit += (s, e) => ended = true;
                items["CloseMenuItem"].PerformClick();
                Assert.True(ended);
                Assert.False(icon.Visible);
            });
        }

        [Fact]
        public void SecondStartExitsWhileOneRuns()
        {
            Registry.CurrentUser.DeleteSubKeyTree(ConfigConstants.RegistryPath, false);
            // The program as the start command runs it (run.sh).
            string root = Path.GetFullPath(Path.Combine(Application.StartupPath, "../../../.."));
            var start = new ProcessStartInfo(Path.Combine(root, "build/Tordalor"), Path.Combine(root, "src/bin/Release/net48/Tordalor.exe"))
            {
                UseShellExecute = false
            };
            Process first = Process.Start(start), second = null;
            try
            {
                // The first instance must still run after 5 seconds; the second must end within 10
                // seconds with exit code 0, while the first keeps running.
                Assert.False(first.WaitForExit(5000));
                second = Process.Start(start);
                Assert.True(second.WaitForExit(10000));
                Assert.Equal(0, second.ExitCode);
                Assert.False(first.HasExited);
            }
            finally
            {
                // Kills any instance still running, so a failed assertion leaves no process
                // behind.
                foreach (Process instance in new[] { first, second }.Where(p => p != null && !p.HasExited))
                    instance.Kill();
            }
        }
    }
}
