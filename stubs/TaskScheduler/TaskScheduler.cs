// Stand-in for Windows' Task Scheduler (the TaskScheduler package), used when not building on
// Windows. Only what TordalorAutostart calls. Each registered task is kept as a file
// <name>.task under the user's profile (LocalApplicationData/TaskScheduler), so a task
// registered earlier is found again and a change of Enabled lasts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Win32.TaskScheduler
{
    public enum TaskLogonType { InteractiveToken = 3 }

    public enum TaskCreation { CreateOrUpdate = 6 }

    public class TaskService
    {
        public static TaskService Instance { get; } = new TaskService();

        public TaskFolder RootFolder { get; } = new TaskFolder();

        internal static string Folder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TaskScheduler");

        public Task GetTask(string taskPath)
        {
            string file = Path.Combine(Folder, taskPath + ".task");
            return File.Exists(file) ? new Task(file) : null;
        }

        public TaskDefinition NewTask()
        {
            return new TaskDefinition();
        }
    }

    public class TaskFolder
    {
        /// <summary>
        /// Writes only the name, user, program paths and the first trigger's delay, and always
        /// marks the task enabled; creation mode, password, logon type, security descriptor,
        /// settings and description are ignored, unlike Task Scheduler, which applies them.
        /// </summary>
        public Task RegisterTaskDefinition(string path, TaskDefinition definition, TaskCreation createType,
            string userId, string password, TaskLogonType logonType, string sddl)
        {
            Directory.CreateDirectory(TaskService.Folder);
            string file = Path.Combine(TaskService.Folder, path + ".task");
            LogonTrigger trigger = definition.Triggers.Count > 0 ? definition.Triggers[0] : null;
            File.WriteAllLines(file, new[] {
                "Name=" + path,
                "User=" + (userId ?? definition.Principal.UserId),
                "Action=" + string.Join(";", definition.Actions.Paths),
                "LogonDelay=" + (trigger == null ? "" : trigger.Delay.ToString()),
                "Enabled=True"
            });
            return new Task(file);
        }
    }

    public class Task
    {
        private readonly string _file;

        internal Task(string file)
        {
            _file = file;
        }

        public bool Enabled
        {
            get { return bool.Parse(Read()["Enabled"]); }
            set
            {
                var values = Read();
                values["Enabled"] = value.ToString();
                File.WriteAllLines(_file, values.Select(v => v.Key + "=" + v.Value));
            }
        }

        private Dictionary<string, string> Read()
        {
            var values = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(_file))
            {
                int eq = line.IndexOf('=');
                values[line.Substring(0, eq)] = line.Substring(eq + 1);
            }
            return values;
        }
    }

    public class TaskDefinition
    {
        public string Data { get; set; }
        public TaskPrincipal Principal { get; } = new TaskPrincipal();
        public TaskRegistrationInfo RegistrationInfo { get; } = new TaskRegistrationInfo();
        public TaskSettings Settings { get; } = new TaskSettings();
        public List<LogonTrigger> Triggers { get; } = new List<LogonTrigger>();
        public ActionCollection Actions { get; } = new ActionCollection();
    }

    public class TaskPrincipal
    {
        public string UserId { get; set; }
        public TaskLogonType LogonType { get; set; }
    }

    public class TaskRegistrationInfo
    {
        public string Author { get; set; }
        public string Description { get; set; }
    }

    public class TaskSettings
    {
        public bool DisallowStartIfOnBatteries { get; set; }
        public bool StopIfGoingOnBatteries { get; set; }
        public TimeSpan ExecutionTimeLimit { get; set; }
        public bool AllowHardTerminate { get; set; }
    }

    public class LogonTrigger
    {
        public bool Enabled { get; set; } = true;
        public TimeSpan Delay { get; set; }
        public string UserId { get; set; }
    }

    public class ActionCollection
    {
        internal List<string> Paths { get; } = new List<string>();

        /// <summary>
        /// Keeps only the path; the arguments and working directory are dropped, unlike the
        /// library, which stores them with the action.
        /// </summary>
        public void Add(string path, string arguments, string workingDirectory)
        {
            Paths.Add(path);
        }
    }
}
