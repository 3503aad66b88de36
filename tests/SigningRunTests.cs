/*
 * Runs TordalorApplicationContext end to end against the sample portal. Each test saves settings
 * to the registry, starts the context, answers any dialogs through Ui.Answer, and pumps messages
 * until the day's log file shows the expected lines. The log test checks that TordalorLogger
 * writes again after a failed write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace dalnotia.Tests
{
    public class SigningRunTests
    {
        /// <summary>
        /// The day's file in the log folder next to the program, named yyyy-MM-dd.txt; the name is
        /// fixed once, when the class is first used.
        /// </summary>
        static readonly string LogFile = Path.Combine(Application.StartupPath, "log", DateTime.Now.ToString("yyyy-MM-dd") + ".txt");

        static string Log()
        {
            // Gives an empty string until the file exists, so polling can start before the first
            // line is written.
            return File.Exists(LogFile) ? File.ReadAllText(LogFile) : "";
        }

        [Fact]
        public void AutostartSignsTheWaitingDocuments()
        {
            Ui.Run(() =>
            {
                // Removing the day's log first keeps lines from earlier runs from satisfying the
                // waits.
                File.Delete(LogFile);
                CertificateData cert = Samples.Certificate("ip-nopin");
                new ConfigSettings
                {
                    Url = Samples.PortalUrl,
                    Interval = 10,
                    Autostart = true,
                    Clients = new Dictionary<Guid, CertificateSettings>
                    {
                        [Samples.IpToken] = new CertificateSettings { Thumbprint = cert.Thumbprint },
                        // A client with documents waiting and no balance left.
                        [Samples.PersonToken] = new CertificateSettings { Thumbprint = Samples.Certificate("org-nopin").Thumbprint }
                    }
                }.SaveSettings();

                // With Autostart set, the context starts signing for both clients on its own: the
                // IP client has two waiting documents, and the person token fails at prepare for
                // want of balance.
                var context = new TordalorApplicationContext();
                ContextMenuStrip menu = Ui.TrayIcon(context).ContextMenuStrip;

                Assert.True(Ui.PumpUntil(() => Log().Contains("Подписано 2 документ(ов)"), 30), Log());
                Assert.True(Ui.PumpUntil(() => Log().Contains("Ошибка вызова метода /prepare, Требуется пополнить баланс"), 5), Log());
                // Stop must become enabled while the service runs; after Stop is clicked, Start
                // becomes enabled and the log records the stop.
                Assert.True(Ui.PumpUntil(() => menu.Items["StopMenuItem"].Enabled, 5));
                menu.Items["StopMenuItem"].PerformClick();
                Assert.True(Ui.PumpUntil(() => menu.Items["StartMenuItem"].Enabled, 10));
                Assert.Contains("Сервис остановлен", Log());
                context.ExitThread();
            });
        }

        [Fact]
        public void LogLinesAreWrittenAgainAfterAFailedWrite()
        {
            // The day's log file is a folder for a moment, so appending to it fails.
            File.Delete(LogFile);
            Directory.CreateDirectory(LogFile);
            // Appending to a path that is a folder fails, and the returned task faults, which Wait
            // rethrows.
            Assert.ThrowsAny<Exception>(() => TordalorLogger.LogError("Сбой").Wait());
            Directory.Delete(LogFile);

            // Eight lines logged at once after the failure must all complete within 10 seconds,
            // and the last one must reach the file.
            Task[] lines = Enumerable.Range(0, 8).Select(i => TordalorLogger.LogInformation("Строка {0}", i)).ToArray();
            Assert.True(Task.WaitAll(lines, 10000));
            Assert.Contains("Строка 7", Log());
        }

        [Fact]
        public void StartRefusesAnExpiredCertificateAndAContainerRefusingItsPin()
        {
            Ui.Run(() =>
            {
                var messages = new List<string>();
                Action<Form> read = box => { messages.Add(Ui.MessageText(box)); box.DialogResult = DialogResult.OK; };
                // Three dialogs come in order. On the first run the expired certificate's message
                // appears; on the second run the PIN prompt appears, is answered with the wrong
                // 0000, and is followed by the container's message.
                using (var dialogs = Ui.Answer(("MessageBoxForm", read),
                    FormTests.EnterPin("0000"),
                    ("MessageBoxForm", read)))
                {
                    foreach (string container in new[] { "person-expired", "org-pin" })
                    {
                        File.Delete(LogFile);
                        new ConfigSettings
                        {
                            Url = Samples.PortalUrl,
                            Autostart = true,
                            Clients = new Dictionary<Guid, CertificateSettings>
                            {
                                [Samples.OrgToken] = new CertificateSettings { Thumbprint = Samples.Certificate(container).Thumbprint }
                            }
                        }.SaveSettings();

                        var context = new TordalorApplicationContext();
                        // Either refusal leaves no working client, so each run logs that it cannot
                        // start.
                        Assert.True(Ui.PumpUntil(() => Log().Contains("Запуск невозможен, нет ни одной рабочей конфигурации"), 10), Log());
                        context.ExitThread();
                    }
                    Assert.True(dialogs.Done);
                }
                Assert.Equal(new[] {
                    "Неверный период действия сертификата для токена " + Samples.OrgToken + ".",
                    "Не удается проверить ключевой контейнер для токена " + Samples.OrgToken + "."
                }, messages);
            });
        }
    }
}
