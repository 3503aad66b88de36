/*
 * Dialog that edits the service URL, polling interval, autostart flag and a set of per-token
 * client certificate settings. The caller fills it through SetUrl, SetInterval, SetAutostart and
 * SetCertificateData, then reads the getters, StartRequest and EnteredPin after ShowDialog returns
 * OK. _certData maps each token to its certificate data and is shown as one ClientControl row per
 * entry. DrawClientSettings rebuilds those rows after every add, edit and delete. Adding and
 * editing open ClientConfigForm modally and store data only when
 * TordalorApplicationContext.ValidateContainer succeeds. Validation also yields a PIN, which is
 * kept in EnteredPin under the same token.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace dalnotia
{
    public partial class ConfigForm : Form
    {
        /// <summary>
        /// Null until SetCertificateData or the first successful add. It is shared by drawing,
        /// editing and deleting.
        /// </summary>
        private Dictionary<Guid, CertificateData> _certData;
        /// <summary>
        /// Becomes true only when certificate data exists and the user answers Yes to starting the
        /// service after saving.
        /// </summary>
        public bool StartRequest = false;
        /// <summary>
        /// Null until the first validated add or edit. Holds the PIN returned by ValidateContainer
        /// for each token.
        /// </summary>
        public Dictionary<Guid, string> EnteredPin;

        public ConfigForm()
        {
            InitializeComponent();

            // Плоский список для настроек
            settingsFlowLayoutPanel.AutoScroll = true;
            // Top-down flow without wrapping stacks one row per client, and AutoScroll adds
            // scrolling once the rows exceed the panel height.
            settingsFlowLayoutPanel.FlowDirection = FlowDirection.TopDown;
            settingsFlowLayoutPanel.WrapContents = false;
        }

        private void textBoxInterval_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Setting Handled drops the key. Only digits and control characters such as Backspace
            // reach the box, and GetInterval still clamps whatever text ends up there.
            e.Handled = !(char.IsDigit(e.KeyChar) || char.IsControl(e.KeyChar));
        }

        private void saveSettings(object sender, EventArgs e)
        {
            // With an empty URL or interval the dialog simply stays open and shows no message.
            if ((!string.IsNullOrEmpty(textBoxUrl.Text)) && (!string.IsNullOrEmpty(textBoxInterval.Text)))
            {
                // The question is asked only when _certData is not null, even if the dictionary is
                // empty. Short-circuiting skips the message box otherwise.
                if ((_certData != null) && (MessageBox.Show(this, "Запустить службу после сохранения настроек?", "Служба АП СВЭД", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes))
                {
                    StartRequest = true;
                }
                // Assigning DialogResult closes this modal form and makes ShowDialog return OK.
                this.DialogResult = DialogResult.OK;
            }
        }

        public Dictionary<Guid, CertificateData> GetCertificateData()
        {
            return _certData;
        }

        public void SetCertificateData(Dictionary<Guid, CertificateData> data)
        {
            _certData = data;
            // The dictionary is stored by reference, so later adds, edits and deletes change the
            // caller's dictionary. The rows are redrawn at once.
            DrawClientSettings();
        }

        public string GetUrl()
        {
            return textBoxUrl.Text;
        }
        public void SetUrl(string url)
        {
            textBoxUrl.Text = url;
        }
        public int GetInterval()
        {
            // Worked cases: "30" gives 30 and "5" is raised to 10. For "abc", an empty string or
            // an out-of-range number, TryParse writes 0, so the result is 10 rather than 60.
            int interval_val = 60;

            Int32.TryParse(textBoxInterval.Text, out interval_val);

            if (interval_val < 10)
            {
                interval_val = 10;
            }
            return interval_val;
        }
        public void SetInterval(int interval)
        {
            textBoxInterval.Text = interval.ToString();
        }
        public bool GetAutostart()
        {
            return autostartCheckBox.Checked;
        }
        public void SetAutostart(bool autostart)
        {
            autostartCheckBox.Checked = autostart;
        }

        /// <summary>
        /// Async void event handler. goToLk also calls it, with null EventArgs, to reuse the same
        /// flow.
        /// </summary>
        private async void getToken(object sender, EventArgs e)
        {
            string token_link = null;
            string url = GetUrl();
            if (string.IsNullOrEmpty(url))
            {
                MessageBox.Show("Не указан Web-адрес сервиса.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Awaiting keeps the UI responsive while the service is asked for a link.
            TordalorResult result = await TordalorCaller.RequestTokenLink(url);
            if (result.Valid)
            {
                try
                {
                    using (System.Text.Json.JsonDocument json = System.Text.Json.JsonDocument.Parse(result.Payload))
                    {
                        // Only the top-level "Url" property of the payload is read. A parse error
                        // or non-string value leaves token_link null, which leads to the error
                        // message below.
                        token_link = PluginUtils.FindJsonValue(json.RootElement, "Url");
                    }
                }
                catch { }
            }
            Uri linkUri = null;
            // Only an absolute http or https link is handed to Process.Start. Anything else,
            // including an invalid payload, shows the error instead.
            if (!string.IsNullOrEmpty(token_link)
                && Uri.TryCreate(token_link, UriKind.Absolute, out linkUri)
                && (linkUri.Scheme == Uri.UriSchemeHttp || linkUri.Scheme == Uri.UriSchemeHttps))
            {
                System.Diagnostics.Process.Start(linkUri.AbsoluteUri);
            }
            else
            {
                MessageBox.Show(this, "Не удается запросить ссылку для получения токена.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void addClient(object sender, EventArgs e)
        {
            ClientConfigForm clientForm = new ClientConfigForm();
            clientForm.Icon = this.Icon;
            clientForm.SetServiceUrl(textBoxUrl.Text);
            // Lets the child form trigger the same token-link flow as this form's button.
            clientForm.SetLkHandler(goToLk);
            if (clientForm.ShowDialog(this) == DialogResult.OK)
            {
                Guid clientToken = clientForm.GetToken();
                CertificateData certClientData = clientForm.GetCertificateData();
                string clientPincode = null;
                // The certificate and its PIN are stored only if the container check passes. On
                // failure nothing changes and the form is disposed.
                if (TordalorApplicationContext.ValidateContainer(certClientData.Thumbprint, certClientData.IsHardware, clientToken.ToString(), out clientPincode))
                {
                    if (EnteredPin == null)
                    {
                        EnteredPin = new Dictionary<Guid, string>();
                    }

                    // Сохраним данные и пинкод
                    if (_certData == null)
                    {
                        _certData = new Dictionary<Guid, CertificateData>();
                    }
                    try
                    {
                        // Dictionary.Add throws ArgumentException for a token that already exists.
                        // Because _certData is added first, a duplicate skips both the PIN add and
                        // the redraw.
                        _certData.Add(clientToken, certClientData);
                        EnteredPin.Add(clientToken, clientPincode);
                        DrawClientSettings();
                    }
                    catch (ArgumentException)
                    {
                        // Значение уже есть
                        MessageBox.Show(this, string.Format("Настройки для токена {0} уже существуют.", clientForm.GetToken()), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            // Forms shown with ShowDialog are not disposed on close, so this releases the child
            // form whatever the result was.
            clientForm.Dispose();
        }

        /// <summary>
        /// Rebuilds every row from _certData. It is called after each change instead of patching
        /// individual rows.
        /// </summary>
        public void DrawClientSettings()
        {
            settingsFlowLayoutPanel.Controls.Clear();
            if (_certData != null)
            {
                foreach (KeyValuePair<Guid, CertificateData> cert in _certData)
                {
                    Guid clientToken = cert.Key;
                    CertificateData clientCertData = cert.Value;

                    ClientControl control = new ClientControl();
                    control.textBoxToken.Text = clientToken.ToString();
                    // Rows show the token read-only and the certificate non-selectable. Changes go
                    // through the edit and delete handlers wired in AddControl.
                    control.textBoxToken.Enabled = false;
                    control.clientCertificateControl.SetData(clientCertData);
                    control.clientCertificateControl.Selectable = false;

                    AddControl(control);
                }
            }
        }

        /// <summary>
        /// Expects a ClientControl; any other control type throws InvalidCastException at the casts
        /// below.
        /// </summary>
        public void AddControl(Control ctl)
        {
            ctl.Left = settingsFlowLayoutPanel.ClientRectangle.Left;
            // The width derives from the panel's client width, for example 460 gives 436.
            ctl.Width = settingsFlowLayoutPanel.ClientSize.Width - 24;
            ((ClientControl)ctl).DrawIcons();
            ((ClientControl)ctl).SetHandlers(editClient, deleteClient);
            ((ClientControl)ctl).clientCertificateControl.DrawData();
            settingsFlowLayoutPanel.Controls.Add(ctl);
        }

        private void editClient(string token)
        {
            // Guid.Parse throws FormatException for a non-GUID string. The indexer below throws
            // KeyNotFoundException if the token is not in _certData.
            Guid clientToken = Guid.Parse(token);
            ClientConfigForm clientForm = new ClientConfigForm();
            clientForm.Icon = this.Icon;
            clientForm.SetServiceUrl(textBoxUrl.Text);
            clientForm.SetTokenData(clientToken, _certData[clientToken]);
            if (clientForm.ShowDialog(this) == DialogResult.OK)
            {
                CertificateData certClientData = clientForm.GetCertificateData();
                string clientPincode = null;
                // If validation fails, the previous data and PIN stay, although the rows are still
                // redrawn below.
                if (TordalorApplicationContext.ValidateContainer(certClientData.Thumbprint, certClientData.IsHardware, token, out clientPincode))
                {
                    // Обновим данные и пин-код при необходимости
                    if (EnteredPin == null)
                    {
                        EnteredPin = new Dictionary<Guid, string>();
                    }
                    string previous_pincode;
                    // Replaces an existing PIN or adds a new one, so an edited token always ends
                    // with the latest PIN.
                    if (EnteredPin.TryGetValue(clientToken, out previous_pincode))
                    {
                        EnteredPin[clientToken] = clientPincode;
                    }
                    else
                    {
                        EnteredPin.Add(clientToken, clientPincode);
                    }
                    _certData[clientToken] = certClientData;
                }
                DrawClientSettings();
            }
            clientForm.Dispose();
        }

        private void deleteClient(string token)
        {
            Guid clientToken = Guid.Parse(token);
            if (MessageBox.Show(this, string.Format("Удалить настройки для токена {0} ?", token), "Внимание", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Remove returns false without throwing when the token is already absent.
                _certData.Remove(clientToken);
                // The PIN goes with the client, so the same token can be added again.
                if (EnteredPin != null)
                {
                    EnteredPin.Remove(clientToken);
                }
                DrawClientSettings();
            }
        }

        private void goToLk(string e)
        {
            // The argument is ignored; this reuses the token-link flow of the button.
            getToken(this, null);
        }
    }
}
