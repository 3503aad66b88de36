/*
 * Runs the application as a tray icon whose menu configures, starts and stops a background signer.
 * The constructor loads settings and, for each configured client, its certificate data and
 * content, keyed by the client's Guid. Starting checks each certificate's validity period,
 * collects a PIN where the key container needs one and registers the certificate with the server.
 * Clients that pass are served by a worker loop that about every Interval seconds fetches hashes,
 * signs them under a mutex and posts the signatures back. Balloon popups are posted to the UI
 * thread, and menu state is switched on the menu's own thread.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Reflection;
using System.Collections.Generic;
using System.Threading;

namespace dalnotia
{
    /// <summary>
    /// Keeps the message loop alive with no main form; ExitThread ends it.
    /// </summary>
    internal class TordalorApplicationContext : ApplicationContext
    {
        /// <summary>
        /// Chooses the balloon icon in popupMessage.
        /// </summary>
        public enum PopupSeverity
		{
            POPUP_INFORMATION,
            POPUP_WARNING,
            POPUP_ERROR
        }

        private IContainer components;

        private NotifyIcon trayIcon;
        private ContextMenuStrip trayIconContextMenu;
        private ToolStripMenuItem closeMenuItem;
        private ToolStripMenuItem startMenuItem;
        private ToolStripMenuItem stopMenuItem;
        private ToolStripMenuItem configMenuItem;

        private ConfigSettings _settings;

        /// <summary>
        /// Per-client certificate data, keyed by the client Guid from the settings; null when
        /// settings are invalid or list no clients. Entries are removed when a certificate falls
        /// outside its validity period, and the Invalid flag marks clients the worker skips.
        /// </summary>
        private Dictionary<Guid, CertificateData> _data;
        /// <summary>
        /// Certificate content per client, sent to the server by PostCertificates when starting.
        /// </summary>
        private Dictionary<Guid, string> _certificate;
        /// <summary>
        /// PIN per client, filled by startSignerTask or the config dialog; a null value means the
        /// container needs none. doClient reads it by index, so every client the worker serves
        /// needs an entry here.
        /// </summary>
        private Dictionary<Guid, string> _pincode;

        /// <summary>
        /// Stop request, read by the worker loop after each 500 ms pass; workerLoop clears it when
        /// it starts.
        /// </summary>
        private bool _exit;
        /// <summary>
        /// Task started by startSignerTask; exit and stop wait on it for at most 500 ms.
        /// </summary>
        private Task _task;
        /// <summary>
        /// Serializes signing calls. doClient takes and releases it with no await in between, as a
        /// Mutex must be released by the thread that took it.
        /// </summary>
        private Mutex _signLock;
        /// <summary>
        /// The UI thread's context, which the tray icon's balloons are posted to.
        /// </summary>
        private SynchronizationContext _uiContext;

        /// <summary>
        /// Loads settings and keeps only clients whose certificate is found with non-empty content,
        /// turning CanStart off when none remain. With invalid settings, _data stays null and
        /// CanStart is left as read.
        /// </summary>
        public TordalorApplicationContext()
		{
            _signLock = new Mutex();

            _settings = new ConfigSettings();
            _settings.ReadSettings();

            if (_settings.Valid)
			{
                if (_settings.Clients != null)
				{
                    _data = new Dictionary<Guid, CertificateData>();
                    _certificate = new Dictionary<Guid, string>();

                    foreach (var client in _settings.Clients)
					{
                        CertificateData data = PluginUtils.FindCertificate(client.Value.Thumbprint);
                        string cert = PluginUtils.GetCertificateContent(client.Value.Thumbprint);
                        
                        if (data != null && !string.IsNullOrEmpty(cert))
						{
                            _data.Add(client.Key, data);
                            _certificate.Add(client.Key, cert);
						}
                    }
				}
                
                // _data is still null here when Clients is null.
                if (_data == null || _data.Count == 0)
				{
                    _settings.CanStart = false;
				}
            }

            InitializeContext();
            // Captured after the menu controls exist, since creating a WinForms control installs
            // the UI synchronization context on this thread when none is set.
            _uiContext = SynchronizationContext.Current;

            trayIcon.Visible = true;
            // CanStart is false here whenever no client loaded, so autostart runs only with at
            // least one certificate.
            if (_settings.CanStart && _settings.Autostart)
                startSignerTask();
        }

        private void InitializeContext()
		{
            components = new Container();
            trayIcon = new NotifyIcon(components);

            trayIcon.Icon = Properties.Resources.AppIcon;
            trayIcon.Text = "Служба АП СВЭД";

            buildContextMenu();

            trayIcon.ContextMenuStrip = trayIconContextMenu;
        }

        /// <summary>
        /// Asks the worker to stop, waits at most 500 ms for its task and 500 ms more, then ends
        /// the message loop; ExitThreadCore hides the icon.
        /// </summary>
        private void exitItem_Click(object sender, EventArgs e)
        {
            _exit = true;
            if (_task != null)
                _task.Wait(500);

            System.Threading.Thread.Sleep(500);
            this.ExitThread();
        }

        private void startItem_Click(object sender, EventArgs e)
        {
            startSignerTask();
        }

        /// <summary>
        /// Only signals the worker; the loop sees the flag after its current pass and then
        /// re-enables Start and Config through invokeStopMenu.
        /// </summary>
        private void stopItem_Click(object sender, EventArgs e)
        {
            _exit = true;
            if (_task != null)
                _task.Wait(500);
        }

        /// <summary>
        /// Opens the configuration dialog, filled from valid settings or given a default URL when
        /// none is set. On OK it rebuilds the client list from the chosen certificates, saves the
        /// settings, reloads certificate content, and starts the signer if the dialog asked for it,
        /// using the PINs it collected.
        /// </summary>
        private void configItem_Click(object sender, EventArgs e)
        {
            ConfigForm frm = new ConfigForm();
            frm.Icon = trayIcon.Icon;

            if (_settings.Valid)
			{
                frm.SetCertificateData(_data);
                frm.SetUrl(_settings.Url);
                frm.SetInterval(_settings.Interval);
                frm.SetAutostart(_settings.Autostart);
			}
            else if (String.IsNullOrEmpty(_settings.Url))
			{
                frm.SetUrl("https://docs-portal.example");
            }
            
            if (frm.ShowDialog() == DialogResult.OK)
            {
                var new_data = frm.GetCertificateData();
                if (new_data != null)
                {
                    // Client settings are replaced whole, keeping only thumbprint and hardware
                    // flag per Guid; when the dialog returns no data, the old clients stay.
                    _settings.Clients = new Dictionary<Guid, CertificateSettings>();
                    foreach (var _new in new_data)
					{
                        CertificateSettings settings = new CertificateSettings();
                        settings.Thumbprint = _new.Value.Thumbprint;
                        settings.IsHardware = _new.Value.IsHardware;

                        _settings.Clients.Add(_new.Key, settings);
                    }
                }                
                _settings.Url = frm.GetUrl();
                _settings.Interval = frm.GetInterval();

                // The scheduler task is touched only when the autostart choice changed.
                if (_settings.Autostart != frm.GetAutostart())
				{
                    _settings.Autostart = frm.GetAutostart();
                    if (_settings.Autostart)
                        TordalorAutostart.CreateTask();
                    else
                        TordalorAutostart.DeleteTask();
                }

                _settings.SaveSettings();

                if (_settings.Valid)
                {
                    // Certificate content is re-read for each client in the new data.
                    _data = new_data;
                    if (_data != null)
                    {
                        _certificate = new Dictionary<Guid, string>();
                        foreach (var item in _data)
                        {
                            string cert = PluginUtils.GetCertificateContent(item.Value.Thumbprint);
                            _certificate.Add(item.Key, cert);
                        }
                    }

                    if (_settings.CanStart)
                    {
                        startMenuItem.Enabled = true;
                        if (frm.StartRequest)
                        {
                            // PINs from the dialog replace any earlier ones, so startSignerTask
                            // prompts only for clients they lack.
                            _pincode = frm.EnteredPin;
                            startSignerTask();
                        }
                    }
                    else
                    {
                        startMenuItem.Enabled = false;
                    }
                }
                else
                    startMenuItem.Enabled = false;
            }
            frm.Dispose();
        }

        /// <summary>
        /// Menu order is Config, separator, Start, Stop, separator, Exit. Stop starts disabled and
        /// Start follows CanStart; the worker swaps these states while it runs.
        /// </summary>
        private void buildContextMenu()
		{
            trayIconContextMenu = new ContextMenuStrip();
            closeMenuItem = new ToolStripMenuItem();
            startMenuItem = new ToolStripMenuItem();
            stopMenuItem = new ToolStripMenuItem();
            configMenuItem = new ToolStripMenuItem();
            
            trayIconContextMenu.SuspendLayout();
            
            trayIconContextMenu.Items.AddRange(new ToolStripItem[] {
                configMenuItem,
                new ToolStripSeparator(),
                startMenuItem,
                stopMenuItem,
                new ToolStripSeparator(),
                closeMenuItem
            });
            trayIconContextMenu.Name = "TrayIconContextMenu";
            
            closeMenuItem.Name = "CloseMenuItem";
            closeMenuItem.Text = "Выход";
            closeMenuItem.Click += new EventHandler(exitItem_Click);
            
            startMenuItem.Name = "StartMenuItem";
            startMenuItem.Text = "Старт";
            startMenuItem.Click += new EventHandler(startItem_Click);
            startMenuItem.Enabled = _settings.CanStart;
            
            stopMenuItem.Name = "StopMenuItem";
            stopMenuItem.Text = "Стоп";
            stopMenuItem.Click += new EventHandler(stopItem_Click);
            stopMenuItem.Enabled = false;
            
            configMenuItem.Name = "ConfigMenuItem";
            configMenuItem.Text = "Настройка";
            configMenuItem.Click += new EventHandler(configItem_Click);

            trayIconContextMenu.ResumeLayout(false);
        }

        /// <summary>
        /// Disposing components also disposes the tray icon created in it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
        }

        protected override void ExitThreadCore()
        {
            // Hiding the icon first takes it off the notification area before the loop ends.
            trayIcon.Visible = false;

            base.ExitThreadCore();
        }

        /// <summary>
        /// Decides whether a client's key container can be used and which PIN to keep. Hardware
        /// tokens always ask for a PIN; software containers ask only when PluginUtils says one is
        /// needed. A cancelled or empty PIN gives false and a null pin; no PIN needed gives true
        /// and a null pin; otherwise TryContainer's result is returned, with the entered PIN in pin
        /// even when that check fails.
        /// </summary>
        public static bool ValidateContainer(string thumbprint, bool is_hardware, string token, out string pin)
		{
            bool result = false;
            string pincode = null;

            bool pincodeNeeded = true;
            if (!is_hardware)
            {
                pincodeNeeded = PluginUtils.PincodeNeeded(thumbprint);
            }

            if (pincodeNeeded)
            {
                PincodeForm frm = new PincodeForm();
                frm.Icon = Properties.Resources.AppIcon;
                frm.SetClientUuid(token);
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    pincode = frm.GetPincode();
                }
            }

            if (pincodeNeeded && String.IsNullOrEmpty(pincode))
            {
                pin = null;
                return false;
            }

            if (pincodeNeeded)
            { 
                result = PluginUtils.TryContainer(thumbprint, pincode);
            }
            else
            {
                pincode = null;
                result = true;
            }

            pin = pincode;
            return result;
        }

        /// <summary>
        /// True only for non-null data whose period contains the local time now: ValidFrom
        /// inclusive, ValidTo exclusive, so a certificate ending exactly now already fails.
        /// </summary>
        public static bool CheckValidityPeriod(CertificateData data)
		{
            bool result = false;
            if (data != null)
			{
                DateTime now = DateTime.Now;
                result = data.ValidFrom <= now && data.ValidTo > now;
            }
            return result;
		}

        /// <summary>
        /// Runs until _exit is set or no usable client is left, serving each usable client in turn
        /// roughly every Interval seconds.
        /// </summary>
        private async void workerLoop()
        {
            _exit = false;
            TordalorLogger.LogInformation("Сервис запущен, версия {0}", GetAppVersion());
            ShowPopupInformation("Сервис запущен");

            // Menu changes run on a pool task because invokeStartMenu polls until the menu handle
            // exists.
            Task.Factory.StartNew(() => invokeStartMenu());

            // Starting at int.MaxValue makes the first pass serve clients at once. Afterwards each
            // 500 ms sleep adds one, so with Interval 30 clients are served again when the counter
            // reaches 61, about 30.5 s plus the time the pass took.
            int counter = int.MaxValue;
            do
            {
                if (counter > _settings.Interval * 2)
                {
                    counter = 0;

                    // Guids are copied to a list first, since doClient may remove expired entries
                    // from _data while they are served.
                    List<Guid> valid = new List<Guid>();
                    if (_data != null)
                    {
                        foreach (var item in _data)
                        {
                            if (!item.Value.Invalid)
                            {
                                valid.Add(item.Key);
                            }
                        }
                    }
                    // With no usable client the loop sets _exit and leaves; only the menu can
                    // start it again.
                    if (valid.Count == 0)
                    {
                        ShowPopupError("Продолжение работы невозможно. Необходимо вмешательство пользователя.");
                        TordalorLogger.LogError("Нет ни одной рабочей конфигурации, продолжение работы невозможно");
                        _exit = true;
                        break;
                    }

                    foreach (var item in valid)
                    {
                        await doClient(item);
                    }
                }

                System.Threading.Thread.Sleep(500);

                counter++;

            } while (!_exit);

            // Reached whether the loop was stopped or ran out of clients.
            Task.Factory.StartNew(() => invokeStopMenu());
            ShowPopupInformation("Сервис остановлен");
            await TordalorLogger.LogInformation("Сервис остановлен");
		}

        /// <summary>
        /// Serves one client: checks the certificate period, asks the server through prepare for
        /// hashes, signs them all in one call and posts the signatures to finish. Returns 1 when
        /// the certificate is out of period, and it is then dropped from _data, or when signing
        /// gave nothing; otherwise 0, including server errors, which are only logged.
        /// </summary>
        private async Task<int> doClient(Guid token)
		{
            if (!CheckValidityPeriod(_data[token]))
            {
                ShowPopupError("Неверный период действия сертификата");
                await TordalorLogger.LogError("Неверный период действия сертификата, токен {0}", token.ToString());
                _data.Remove(token);
                return 1;
            }

            string url = _settings.Url;
            string thumbprint = _settings.Clients[token].Thumbprint;

            TordalorResult result =
                await TordalorCaller.BulkSignaturePrepare(url, token, thumbprint);

            if (result.Valid)
            {
                List<HashPayload> payload =
                    TordalorCaller.PrepareHashPayload(result);

                // No hashes means nothing to sign on this pass.
                if (payload.Count > 0)
                {
                    // Only one signing call runs at a time.
                    _signLock.WaitOne();

                    // payload is passed by ref, so SignHashes may change the list that is counted
                    // below.
                    string signature =
                        PluginUtils.SignHashes(ref payload, thumbprint, _pincode[token]);

                    _signLock.ReleaseMutex();


                    if (!String.IsNullOrEmpty(signature))
                    {
                        List<SignaturePayload> sigPayload =
                            PluginUtils.PrepareSignaturePayload(signature);

                        // A non-empty signature that yields no entries is logged with the number
                        // of hashes prepared.
                        if (sigPayload.Count > 0)
                        {
                            TordalorResult resultFinish =
                                await TordalorCaller.BulkSignatureFinish(url, token, sigPayload);

                            if (resultFinish.Valid)
                            {
                                await TordalorLogger.LogInformation("Подписано {0} документ(ов)", sigPayload.Count);
                            }
                            else
                            {
                                await TordalorLogger.LogError("Ошибка вызова метода /finish, {0}", resultFinish.ResultCode);
                            }
                        }
                        else
                        {
                            await TordalorLogger.LogError("Обнаружено {0} документ(ов), но отсутствуют данные", payload.Count);
                        }
                    }
                    else
                    {
                        ShowPopupError("Сбой при подписании документа. Необходимо вмешательство пользователя.");
                        await TordalorLogger.LogError("Сбой при доступе к контейнеру для токена {0}", token.ToString());
                        return 1;
                    }
                }
            }
            else
            {
                await TordalorLogger.LogError("Ошибка вызова метода /prepare, {0}", result.ResultCode);
            }

            return 0;
        }

        /// <summary>
        /// Maps severity to the balloon icon; a value outside the three leaves no icon.
        /// </summary>
        private void popupMessage(PopupSeverity severity, string message)
        {
            string title = trayIcon.Text;
            ToolTipIcon icon = ToolTipIcon.None;

            switch (severity)
            {
                case PopupSeverity.POPUP_INFORMATION:
                    icon = ToolTipIcon.Info; break;
                case PopupSeverity.POPUP_WARNING:
                    icon = ToolTipIcon.Warning; break;
                case PopupSeverity.POPUP_ERROR:
                    icon = ToolTipIcon.Error; break;
            }

            // The balloon is shown for 3000 ms, titled with the tray text, from the UI thread:
            // Mono's tray icon shows no balloon asked for from a pool thread.
            _uiContext.Post(state => trayIcon.ShowBalloonTip(3000, title, message, icon), null);
        }

        /// <summary>
        /// Each popup helper returns at once; a pool task calls popupMessage, which posts the
        /// balloon to the UI thread.
        /// </summary>
        public void ShowPopupInformation(string message)
        {
            Task.Factory.StartNew(() => {
                this.popupMessage(PopupSeverity.POPUP_INFORMATION, message);
            });
        }
        public void ShowPopupWarning(string message)
        {
            Task.Factory.StartNew(() => {
                this.popupMessage(PopupSeverity.POPUP_WARNING, message);
            });
        }
        public void ShowPopupError(string message)
        {
            Task.Factory.StartNew(() => {
                this.popupMessage(PopupSeverity.POPUP_ERROR, message);
            });
        }

        /// <summary>
        /// Prepares every client before the worker starts: expired certificates are reported and
        /// removed after the loop, clients without a PIN are asked for one, and each certificate is
        /// registered with the server. A client's Invalid flag ends up true when its container
        /// check or registration fails and false otherwise, and the worker starts only if at least
        /// one client is left with it false.
        /// </summary>
        private async void startSignerTask()
        {
            List<Guid> marked_for_removal = new List<Guid>();

            foreach (var item in _data)
            {
                if (!CheckValidityPeriod(item.Value))
                {
                    MessageBox.Show(String.Format("Неверный период действия сертификата для токена {0}.", item.Key.ToString()),
                        "Ошибка",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);

                    marked_for_removal.Add(item.Key);
                    continue;
                }

                // A PIN already held, even a null one, counts as present, so no prompt repeats.
                if (_pincode == null || !_pincode.TryGetValue(item.Key, out _))
                {
                    string pin;

                    if (ValidateContainer(item.Value.Thumbprint, item.Value.IsHardware, item.Key.ToString(), out pin))
                    {
                        if (_pincode == null)
                            _pincode = new Dictionary<Guid, string>();
                        _pincode.Add(item.Key, pin);
                        item.Value.Invalid = false;
                    }
                    else
                    {
                        MessageBox.Show(String.Format("Не удается проверить ключевой контейнер для токена {0}.", item.Key.ToString()),
                            "Ошибка",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                        item.Value.Invalid = true;
                        continue;
                    }
                }

                TordalorResult result =
                    await TordalorCaller.PostCertificates(_settings.Url, item.Key, _certificate[item.Key]);

                if (!result.Valid)
                {
                    MessageBox.Show(String.Format("Не удается зарегистрировать сертификат для токена {0}.", item.Key.ToString()),
                        "Ошибка",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    item.Value.Invalid = true;
                }
                else
                    item.Value.Invalid = false;
            }

            // Removal waits until after the enumeration, as changing a Dictionary during foreach
            // throws.
            foreach (var item in marked_for_removal)
            {
                _data.Remove(item);
            }

            int valid_clients = 0;
            foreach (var item in _data)
            {
                if (!item.Value.Invalid)
                    valid_clients++;
            }

            if (valid_clients > 0)
            {
                // workerLoop runs on a pool thread.
                _task = Task.Factory.StartNew(() => workerLoop());
            }
            else
            {
                ShowPopupError("Запуск невозможен, нет ни одной рабочей конфигурации");
                await TordalorLogger.LogError("Запуск невозможен, нет ни одной рабочей конфигурации");
            }

            return;
        }

        /// <summary>
        /// Control.Invoke needs the menu's window handle, which may not exist yet, so this polls
        /// every 200 ms first. The change then runs on the menu's thread: while the worker runs,
        /// Start and Config are off and Stop is on.
        /// </summary>
        private void invokeStartMenu()
		{
            // Wait while context menu is creating
            do
            {
                System.Threading.Thread.Sleep(200);
            }
            while (!trayIconContextMenu.IsHandleCreated);

            trayIconContextMenu.Invoke((MethodInvoker)delegate () {
                startMenuItem.Enabled = false;
                configMenuItem.Enabled = false;
                stopMenuItem.Enabled = true;
                return;
            });
		}

        /// <summary>
        /// Reverses invokeStartMenu once the loop ends, with the same wait for the handle.
        /// </summary>
        private void invokeStopMenu()
		{
            // Wait while context menu is creating
            do
            {
                System.Threading.Thread.Sleep(200);
            }
            while (!trayIconContextMenu.IsHandleCreated);

            trayIconContextMenu.Invoke((MethodInvoker)delegate () {
                startMenuItem.Enabled = true;
                configMenuItem.Enabled = true;
                stopMenuItem.Enabled = false;
                return;
            });
        }

        /// <summary>
        /// Builds the version string with a build time read from the version numbers: Build counts
        /// days from a fixed base date and Revision counts two-second steps, so Build 100 with
        /// Revision 1800 gives day 100 plus one hour.
        /// </summary>
        public static string GetAppVersion()
		{
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            DateTime build = new DateTime(2000, 1, 1).AddDays(version.Build).AddSeconds(version.Revision * 2);
            return String.Format("{0} ({1})", version, build);
        }
    }
}
