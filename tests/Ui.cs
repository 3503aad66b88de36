using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace dalnotia.Tests
{
    /// <summary>
    /// Drives the program's forms as a user would, from the UI thread's message loop.
    /// </summary>
    static class Ui
    {
        private static readonly BlockingCollection<Action> UiWork = new BlockingCollection<Action>();
        private static Thread UiThread;

        /// <summary>
        /// Runs a test's body on the one UI thread, under the Windows Forms context, as the
        /// program runs its forms: Mono's context posts to the thread that first made one.
        /// </summary>
        public static void Run(Action body)
        {
            if (UiThread == null)
            {
                UiThread = new Thread(() =>
                {
                    SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                    foreach (Action work in UiWork.GetConsumingEnumerable())
                        work();
                }) { IsBackground = true };
                UiThread.SetApartmentState(ApartmentState.STA);
                UiThread.Start();
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                UiWork.Add(() =>
                {
                    try { body(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Pumps the message loop until done() or the time runs out.</summary>
        public static bool PumpUntil(Func<bool> done, int seconds)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            return done();
        }

        /// <summary>
        /// Answers the dialogs that the program opens (modal ones and message boxes too), in
        /// order: each step acts on the topmost open form once it is of the step's type. Dispose
        /// it when done; Done tells whether every step ran.
        /// </summary>
        public static Script Answer(params (string form, Action<Form> act)[] steps)
        {
            return new Script(steps);
        }

        public sealed class Script : IDisposable
        {
            private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 200 };
            private readonly Queue<(string form, Action<Form> act)> _steps;
            private readonly Stopwatch _idle = Stopwatch.StartNew();
            private bool _busy;

            public Script((string form, Action<Form> act)[] steps)
            {
                _steps = new Queue<(string, Action<Form>)>(steps);
                _timer.Tick += (s, e) =>
                {
                    // Ticks come again from inside the modal loops that a step opens.
                    Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                    if (top != null && top.Modal && _idle.Elapsed.TotalSeconds > 30)
                        top.DialogResult = DialogResult.Cancel; // a dialog nobody answers fails the test, not hangs it
                    if (_busy || top == null || _steps.Count == 0 || top.GetType().Name != _steps.Peek().form)
                        return;
                    _idle.Restart();
                    Action<Form> act = _steps.Dequeue().act;
                    _busy = true;
                    top.BeginInvoke(new Action(() => { _busy = false; act(top); }));
                };
                _timer.Start();
            }

            public bool Done => _steps.Count == 0;

            public void Dispose()
            {
                _timer.Dispose();
            }
        }

        /// <summary>The text of one of Mono's message boxes.</summary>
        public static string MessageText(Form messageBox)
        {
            return (string)messageBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(messageBox);
        }

        /// <summary>
        /// The tray icon, its menu's handle made as when the user first opens the menu.
        /// </summary>
        public static NotifyIcon TrayIcon(TordalorApplicationContext context)
        {
            var icon = (NotifyIcon)typeof(TordalorApplicationContext)
                .GetField("trayIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(context);
            icon.ContextMenuStrip.Handle.ToString();
            return icon;
        }

        /// <summary>A control that has no PerformClick (an icon) clicked.</summary>
        public static void Click(Control control)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { EventArgs.Empty });
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).First();
        }
    }
}
