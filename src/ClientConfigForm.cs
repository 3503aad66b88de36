/*
 * Dialog that binds a client token to a certificate. The user types a token and presses the choose
 * button. selectCertificate then parses the token and asks the service at the URL given by
 * SetServiceUrl for client data. It lists the matching certificates in a SelectCertificateForm and
 * shows the chosen one in the embedded ClientControl preview. Apply closes the dialog with OK only
 * when a certificate is held and passes the validity check, after which callers read GetToken and
 * GetCertificateData. SetTokenData preloads an existing pair and locks the token field.
 */
using System;
using System.Windows.Forms;

namespace dalnotia
{
    public class ClientConfigForm : Form
    {
        private Guid _token = Guid.Empty;
        private CertificateData _certData;
        private string _url;

        private System.ComponentModel.IContainer components;
        private ClientControl clientSettingsControl;
        private Button btnChooseCertificate;
        private Button btnApplyChanges;
        private Button btnCancel;

        public ClientConfigForm()
        {
            InitializeComponent();
            // Makes the preview ignore selection clicks, because it only displays the chosen
            // certificate.
            clientSettingsControl.clientCertificateControl.Selectable = false;

            if(_token != Guid.Empty)
            {
                clientSettingsControl.textBoxToken.Text = _token.ToString();
                clientSettingsControl.textBoxToken.ReadOnly = true;
            }
            else
            {
                clientSettingsControl.btnOpenLk.Visible = true;
            }

            // Apply stays disabled until a certificate is picked in selectCertificate.
            btnApplyChanges.Enabled = false;
        }
        /// <summary>
        /// Declared async void so it can await the service from the button's Click; SetServiceUrl
        /// must have run before. On a failed parse, TryParse still overwrites _token with
        /// Guid.Empty.
        /// </summary>
        private async void selectCertificate(object sender, EventArgs e)
        {
            if(Guid.TryParse(clientSettingsControl.textBoxToken.Text, out _token))
            {
                Cursor = Cursors.WaitCursor;
                TordalorResult tokenInfo = await TordalorCaller.RequestTokenInfo(_url, _token);
                if (tokenInfo.Valid)
                {
                    ClientData clientData = new ClientData();
                    // IsValid below accepts the data only when an 11-character SNILS survived
                    // Load.
                    clientData.Load(tokenInfo.Payload);
                    if(clientData.IsValid())
                    {
                        SelectCertificateForm certSelection = new SelectCertificateForm();
                        certSelection.Icon = Icon;

                        var certs = PluginUtils.GetCertificatesList(clientData);
                        foreach (var certificate in certs)
                        {
                            CertificateControl cert = new CertificateControl();
                            cert.SetData(certificate);
                            certSelection.AddControl(cert);
                        }
                        Cursor = Cursors.Default;
                        if (certs.Count > 0)
                        {
                            if (certSelection.ShowDialog(this) == DialogResult.OK)
                            {
                                // Locking the token here keeps it matched to the certificate just
                                // chosen for it.
                                _certData = certSelection.GetCertificateData();
                                clientSettingsControl.clientCertificateControl.SetData(_certData);
                                clientSettingsControl.clientCertificateControl.DrawData();
                                clientSettingsControl.textBoxToken.ReadOnly = true;
                                clientSettingsControl.btnOpenLk.Visible = false;
                                btnApplyChanges.Enabled = true;
                            }
                        }
                        else
                        {
                            Cursor = Cursors.Default;
                            MessageBox.Show("Не обнаружены соответствующие токену сертификаты.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        // Disposed on every path that created it, whether the user confirmed,
                        // cancelled or no certificate was found.
                        certSelection.Dispose();
                    }
                    else
                    {
                        Cursor = Cursors.Default;
                        MessageBox.Show("Получена некорректная информация о клиенте.\n," +
                        "Обратитесь в службу технической поддержки", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    Cursor = Cursors.Default;
                    MessageBox.Show("Не удалось получить информацию о клиенте.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    clientSettingsControl.textBoxToken.Focus();
                }

                // Catch-all reset so that no branch leaves the wait cursor on the form.
                if (Cursor == Cursors.WaitCursor)
                {
                    Cursor = Cursors.Default;
                }
            }
            else
            {
                MessageBox.Show("Пожалуйста, укажите корректный токен.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                clientSettingsControl.textBoxToken.Focus();
            }
        }

        public void SetServiceUrl(string url)
        {
            _url = url;
        }

        private void applyChanges(object sender, EventArgs e)
        {
            // Setting DialogResult closes the modal form with OK; a missing certificate, or one
            // that fails CheckValidityPeriod, keeps the form open.
            if(_certData != null && TordalorApplicationContext.CheckValidityPeriod(_certData))
            {
                DialogResult = DialogResult.OK;
            } else
            {
                MessageBox.Show("Пожалуйста, выберите корректный сертификат.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                clientSettingsControl.textBoxToken.Focus();
            }
        }

        /// <summary>
        /// Holds Guid.Empty until a token is parsed or set.
        /// </summary>
        public Guid GetToken()
        {
            return _token;
        }

        public CertificateData GetCertificateData()
        {
            return _certData;
        }

        /// <summary>
        /// Preloads a saved token and certificate, hides the LK button and locks the token; Apply
        /// keeps its current enabled state.
        /// </summary>
        public void SetTokenData(Guid token, CertificateData data)
        {
            _token = token;
            clientSettingsControl.textBoxToken.Text = token.ToString();
            clientSettingsControl.textBoxToken.ReadOnly = true;
            clientSettingsControl.btnOpenLk.Visible = false;
            _certData = data;
            clientSettingsControl.clientCertificateControl.SetData(_certData);
            clientSettingsControl.clientCertificateControl.DrawData();
        }

        /// <summary>
        /// Forwards to the embedded control, whose LK button invokes the handler with null.
        /// </summary>
        public void SetLkHandler(ClientControl.ClientControlHandler lk)
        {
            clientSettingsControl.SetLkHandler(lk);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// btnCancel closes the dialog through its DialogResult alone, with no handler.
        /// </summary>
        private void InitializeComponent()
        {
            btnChooseCertificate = new Button();
            btnApplyChanges = new Button();
            btnCancel = new Button();
            clientSettingsControl = new ClientControl();
            SuspendLayout();
            // 
            // btnChooseCertificate
            // 
            btnChooseCertificate.Location = new System.Drawing.Point(13, 313);
            btnChooseCertificate.Name = "btnChooseCertificate";
            btnChooseCertificate.Size = new System.Drawing.Size(139, 23);
            btnChooseCertificate.TabIndex = 1;
            btnChooseCertificate.Text = "Выбрать сертификат";
            btnChooseCertificate.UseVisualStyleBackColor = true;
            btnChooseCertificate.Click += selectCertificate;
            // 
            // btnApplyChanges
            // 
            btnApplyChanges.Location = new System.Drawing.Point(182, 313);
            btnApplyChanges.Name = "btnApplyChanges";
            btnApplyChanges.Size = new System.Drawing.Size(139, 23);
            btnApplyChanges.TabIndex = 3;
            btnApplyChanges.Text = "Принять изменения";
            btnApplyChanges.UseVisualStyleBackColor = true;
            btnApplyChanges.Click += applyChanges;
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(353, 313);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(88, 23);
            btnCancel.TabIndex = 4;
            btnCancel.Text = "Отмена";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // clientSettingsControl
            // 
            clientSettingsControl.BorderStyle = BorderStyle.FixedSingle;
            clientSettingsControl.Location = new System.Drawing.Point(13, 13);
            clientSettingsControl.Name = "clientSettingsControl";
            clientSettingsControl.Size = new System.Drawing.Size(428, 278);
            clientSettingsControl.TabIndex = 0;
            // 
            // ClientConfigForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(457, 351);
            Controls.Add(btnCancel);
            Controls.Add(btnApplyChanges);
            Controls.Add(btnChooseCertificate);
            Controls.Add(clientSettingsControl);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            Name = "ClientConfigForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Настройки клиента";
            ResumeLayout(false);
        }
    }
}
