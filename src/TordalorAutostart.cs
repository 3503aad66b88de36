/*
 * Turns on or off a per-user Task Scheduler task that starts this executable at logon. CreateTask
 * re-enables an existing task of the same name or registers a new one, while DeleteTask only
 * disables it and leaves the registration in place. Both derive the task name from the current
 * Windows user.
 */
using System;
using Microsoft.Win32.TaskScheduler;
using System.Security.Principal;
using System.IO;
using System.Windows.Forms;

namespace dalnotia
{
    public static class TordalorAutostart
    {
		#region Consts

        private static string _name = "SvedAutorun";
        private static string _desc = "Автозапуск АП СВЭД";

        #endregion

		#region Public Methods

        public static void CreateTask()
		{
            string user = WindowsIdentity.GetCurrent().Name;
            string taskname = TaskNameByUser(user);

            TaskService ts = TaskService.Instance;
            TaskFolder f = ts.RootFolder;

            // An existing task is only re-enabled; its action path and settings are left as they
            // were.
            Task task = ts.GetTask(taskname);
            if (task != null)
			{
                // Task already created - change it
                task.Enabled = true;
                return;
			}

            // Create new task
            string app_path = Path.GetFullPath(Application.ExecutablePath);
            TaskDefinition td = ts.NewTask();

            td.Data = taskname;

            td.Principal.UserId = user;
            td.Principal.LogonType = TaskLogonType.InteractiveToken;

            td.RegistrationInfo.Author = user;
            td.RegistrationInfo.Description = _desc;
            
            // Battery rules are lifted, the run limit is set to 720 days and hard termination is
            // disallowed, so the scheduler does not stop the long-running tray process.
            td.Settings.DisallowStartIfOnBatteries = false;
            td.Settings.StopIfGoingOnBatteries = false;
            td.Settings.ExecutionTimeLimit = TimeSpan.FromDays(720);
            td.Settings.AllowHardTerminate = false;

            // Fires at logon of this same user, 10 seconds after it.
            LogonTrigger trigger = new LogonTrigger();
            trigger.Enabled = true;
            trigger.Delay = new TimeSpan(0, 0, 10);
            trigger.UserId = user;
            
            td.Triggers.Add(trigger);
            td.Actions.Add(app_path, null, null);

            try
			{
                // Scheduler errors are shown in a message box instead of being thrown to the
                // caller.
                f.RegisterTaskDefinition(taskname, td,
                    TaskCreation.CreateOrUpdate, null, null, TaskLogonType.InteractiveToken, null);
			}
            catch (Exception ex)
			{
                MessageBox.Show(null, ex.Message, "Ошибка планировщика задач", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public static void DeleteTask()
		{
            string user = WindowsIdentity.GetCurrent().Name;
            string taskname = TaskNameByUser(user);

            Task task = TaskService.Instance.GetTask(taskname);
            if (task != null)
			{
                task.Enabled = false;
            }
        }
        
        #endregion

		#region Private Methods

        private static string TaskNameByUser(string user)
		{
            // Keeps the part after the last backslash, e.g. MACHINE\operator gives
            // SvedAutorun_operator; a name with no backslash is used whole.
            string[] split = user.Split(new char[] { '\\' });
            string name = split[split.GetUpperBound(0)];
            return _name + "_" + name;
        }
        
        #endregion
    }
}
