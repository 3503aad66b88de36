/*
 * Entry point that runs TordalorApplicationContext only when no other process with this
 * executable's name is running; a second launch exits silently. Before the message loop starts, it
 * asks Windows to keep the system awake for this thread. After Application.Run returns, it clears
 * that request by setting ES_CONTINUOUS alone.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace dalnotia
{
    static class Program
    {

        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        public enum ShowWindowConstants : int
        {
            SW_HIDE = 0,
            SW_SHOWNORMAL = 1,
            SW_SHOWMINIMIZED = 2,
            SW_SHOWMAXIMIZED = 3,
            SW_SHOWNOACTIVATE = 4,
            SW_RESTORE = 9,
            SW_SHOWDEFAULT = 10,
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE esFlags);
        public enum EXECUTION_STATE : uint
        {
            ES_AWAYMODE_REQUIRED = 0x00000040,
            ES_CONTINUOUS = 0x80000000,
            ES_DISPLAY_REQUIRED = 0x00000002,
            ES_SYSTEM_REQUIRED = 0x00000001,
            ES_USER_PRESENT = 0x00000004
        }

        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Проверим, что запущен 1 процесс
            int currentProcessInstanceCount = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Application.ExecutablePath)).Length;
            // The count includes this process, so 1 means no other instance exists.
            if (currentProcessInstanceCount == 1)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                TordalorApplicationContext context = new TordalorApplicationContext();
                // ES_CONTINUOUS keeps the requirement in force until the next call on this thread,
                // and ES_SYSTEM_REQUIRED prevents sleep. The reset after Run happens on this same
                // thread.
                SetThreadExecutionState(EXECUTION_STATE.ES_CONTINUOUS | EXECUTION_STATE.ES_SYSTEM_REQUIRED);

                // Blocks until the context exits its message loop; only then is the sleep
                // prevention cleared.
                Application.Run(context);

                // Отменяем предотвращение сна устройства
                SetThreadExecutionState(EXECUTION_STATE.ES_CONTINUOUS);
            }
        }
    }
}
