using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace dalnotia.Tests
{
    public class SigningRunTests
    {
        /// <summary>Pumps the message loop until done() or the time runs out.</summary>
        static bool PumpUntil(Func<bool> done, int seconds)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
            return done();
        }

        static readonly string LogFile = Path.Combine(Application.StartupPath, "log", DateTime.Now.ToString("yyyy-MM-dd") + ".txt");

        static string Log()
        {
            return File.Exists(LogFile) ? File.ReadAllText(LogFile) : "";
        }

        [Fact]
        public void AutostartSignsTheWaitingDocuments()
        {
            File.Delete(LogFile);
            CertificateData cert = Samples.Certificate("ip-nopin");
            new ConfigSettings
            {
                Url = Samples.PortalUrl,
                Interval = 10,
                Autostart = true,
                Clients = new Dictionary<Guid, CertificateSettings>
                {
                    [Samples.IpToken] = new CertificateSettings { Thumbprint = cert.Thumbprint, IsHardware = cert.IsHardware }
                }
            }.SaveSettings();

            var context = new TordalorApplicationContext();
            ContextMenuStrip menu = ((NotifyIcon)typeof(TordalorApplicationContext)
                .GetField("trayIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(context)).ContextMenuStrip;
            IntPtr handle = menu.Handle;

            Assert.True(PumpUntil(() => Log().Contains("Подписано 2 документ(ов)"), 30), Log());
            Assert.True(PumpUntil(() => menu.Items["StopMenuItem"].Enabled, 5));
            menu.Items["StopMenuItem"].PerformClick();
            Assert.True(PumpUntil(() => menu.Items["StartMenuItem"].Enabled, 10));
            Assert.Contains("Сервис остановлен", Log());
            context.ExitThread();
        }
    }
}
