using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows.Forms;
using Xunit;
using TaskService = Microsoft.Win32.TaskScheduler.TaskService;

namespace dalnotia.Tests
{
    public class AutostartTests
    {
        [Fact]
        public void CreateRegistersTheUsersLogonTaskAndDeleteOnlyDisablesIt()
        {
            // The task is named after the account name past the last backslash. DeleteTask must
            // only disable it, so GetTask still finds it afterwards.
            string taskName = "SvedAutorun_" + WindowsIdentity.GetCurrent().Name.Split('\\').Last();

            TordalorAutostart.CreateTask();
            Assert.True(TaskService.Instance.GetTask(taskName).Enabled);
            // The stand-in keeps the task as a file under the user's profile.
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "TaskScheduler", taskName + ".task");
            Assert.Contains("Action=" + Path.GetFullPath(Application.ExecutablePath), File.ReadAllLines(file));

            TordalorAutostart.DeleteTask();
            Assert.False(TaskService.Instance.GetTask(taskName).Enabled);

            // Creating it again must enable the kept task again.
            TordalorAutostart.CreateTask();
            Assert.True(TaskService.Instance.GetTask(taskName).Enabled);
        }
    }
}
