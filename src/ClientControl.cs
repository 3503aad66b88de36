/*
 * Panel for one client: a token box, a CertificateControl preview, edit and delete icons, and a
 * hidden LK button. Clicks are forwarded to delegates the owner supplies. Edit and delete receive
 * the current token text, and a handler left unset makes its click do nothing.
 */
using System;
using System.Windows.Forms;

namespace dalnotia
{
    public class ClientControl : UserControl
    {
        /// <summary>
        /// Receives the token text, or null when called from the LK button.
        /// </summary>
        public delegate void ClientControlHandler(string token);

        private ClientControlHandler editHandler;
        private ClientControlHandler deleteHandler;
        private ClientControlHandler lkHandler;

        private System.ComponentModel.IContainer components;
        private Label label9;
        private Label label1;
        /// <summary>
        /// Public so that owning forms read and lock the token directly.
        /// </summary>
        public TextBox textBoxToken;
        public CertificateControl clientCertificateControl;
        private PictureBox pictDelete;
        private PictureBox pictEdit;
        public Button btnOpenLk;

        public ClientControl()
        {
            InitializeComponent();
        }

        private void EditSettings(object sender, EventArgs e)
        {
            editHandler?.Invoke(textBoxToken.Text);
        }

        private void DeleteSettings(object sender, EventArgs e)
        {
            deleteHandler?.Invoke(textBoxToken.Text); 
        }

        /// <summary>
        /// Subscribes without removing earlier handlers, so call it once per control or each click
        /// fires repeatedly.
        /// </summary>
        public void DrawIcons()
        {
            pictEdit.Image = Properties.Resources.icon_edit;
            pictEdit.Cursor = Cursors.Hand;
            pictEdit.Click += EditSettings;
            pictDelete.Image = Properties.Resources.icon_delete;
            pictDelete.Cursor = Cursors.Hand;
            pictDelete.Click += DeleteSettings;
        }

        public void SetHandlers(ClientControlHandler edit, ClientControlHandler delete)
        {
            editHandler = edit;
            deleteHandler = delete;
        }

        /// <summary>
        /// Passes null instead of the token, so the handler cannot rely on its argument.
        /// </summary>
        private void showLkPage(object sender, EventArgs e)
        {
            lkHandler?.Invoke(null);
        }

        public void SetLkHandler(ClientControlHandler lk)
        {
            lkHandler = lk;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            textBoxToken = new TextBox();
            label9 = new Label();
            label1 = new Label();
            clientCertificateControl = new CertificateControl();
            pictDelete = new PictureBox();
            pictEdit = new PictureBox();
            btnOpenLk = new Button();
            ((System.ComponentModel.ISupportInitialize)pictDelete).BeginInit();
            ((System.ComponentModel.ISupportInitialize)pictEdit).BeginInit();
            SuspendLayout();
            // 
            // textBoxToken
            // 
            textBoxToken.Location = new System.Drawing.Point(54, 12);
            textBoxToken.Name = "textBoxToken";
            textBoxToken.Size = new System.Drawing.Size(255, 20);
            textBoxToken.TabIndex = 10;
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Location = new System.Drawing.Point(10, 15);
            label9.Name = "label9";
            label9.Size = new System.Drawing.Size(38, 13);
            label9.TabIndex = 9;
            label9.Text = "Токен";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(13, 43);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(68, 13);
            label1.TabIndex = 12;
            label1.Text = "Сертификат";
            // 
            // clientCertificateControl
            // 
            clientCertificateControl.BackColor = System.Drawing.Color.White;
            clientCertificateControl.BorderStyle = BorderStyle.FixedSingle;
            clientCertificateControl.ForeColor = System.Drawing.Color.Black;
            clientCertificateControl.Location = new System.Drawing.Point(13, 59);
            clientCertificateControl.Name = "clientCertificateControl";
            clientCertificateControl.Selectable = true;
            clientCertificateControl.Selected = false;
            clientCertificateControl.Size = new System.Drawing.Size(401, 208);
            clientCertificateControl.TabIndex = 11;
            // 
            // pictDelete
            // 
            pictDelete.Location = new System.Drawing.Point(382, 12);
            pictDelete.Name = "pictDelete";
            pictDelete.Size = new System.Drawing.Size(32, 32);
            pictDelete.TabIndex = 13;
            pictDelete.TabStop = false;
            // 
            // pictEdit
            // 
            pictEdit.Location = new System.Drawing.Point(337, 12);
            pictEdit.Name = "pictEdit";
            pictEdit.Size = new System.Drawing.Size(32, 32);
            pictEdit.TabIndex = 14;
            pictEdit.TabStop = false;
            // 
            // btnOpenLk
            // 
            btnOpenLk.Location = new System.Drawing.Point(327, 12);
            btnOpenLk.Name = "btnOpenLk";
            btnOpenLk.Size = new System.Drawing.Size(87, 23);
            btnOpenLk.TabIndex = 15;
            btnOpenLk.Text = "Узнать в ЛК";
            btnOpenLk.UseVisualStyleBackColor = true;
            btnOpenLk.Visible = false;
            btnOpenLk.Click += showLkPage;
            // 
            // ClientControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BorderStyle = BorderStyle.FixedSingle;
            Controls.Add(btnOpenLk);
            Controls.Add(pictEdit);
            Controls.Add(pictDelete);
            Controls.Add(label1);
            Controls.Add(clientCertificateControl);
            Controls.Add(textBoxToken);
            Controls.Add(label9);
            Name = "ClientControl";
            Size = new System.Drawing.Size(428, 282);
            ((System.ComponentModel.ISupportInitialize)pictDelete).EndInit();
            ((System.ComponentModel.ISupportInitialize)pictEdit).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
