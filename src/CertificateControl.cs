/*
 * Shows one certificate's details as a card of up to eight stacked labels plus an icon that opens
 * the system certificate viewer. Callers store a CertificateData with SetData and then call
 * DrawData, which fills the labels in a fixed order and skips subject fields that are absent.
 * Cards that share a parent behave as a single-choice group. A click on a card or on one of its
 * labels runs SelectCertificate, which highlights that card and clears the other selectable ones.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace dalnotia
{
    public class CertificateControl : UserControl
    {
        private bool _selected;

        /// <summary>
        /// When false, SelectCertificate leaves this card's Selected state untouched, so the card
        /// works as a read-only preview.
        /// </summary>
        public bool Selectable { get; set; }
        
        private CertificateData _data;

        private System.ComponentModel.IContainer components;
        private PictureBox pictCertificate;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;
        private Label label7;
        private Label label8;

        public CertificateControl()
        {
            InitializeComponent();
            Selectable = true;
            Selected = false;
            // Blanks the designer placeholders so that labels DrawData does not fill stay empty.
            for (int i = 0; i < 8; ++i)
            {
                GetLabelByIndex(i).Text = "";
            }
        }

        /// <summary>
        /// Only the card equal to sender ends up selected; every other selectable card of exactly
        /// this runtime type is cleared. Label clicks arrive through ClickChild, which passes the
        /// card as sender.
        /// </summary>
        private void SelectCertificate(object sender, EventArgs e)
        {
            foreach (Control control in Parent.Controls)
            {
                Type t = control.GetType();
                if (typeof(CertificateControl) == t && ((CertificateControl)control).Selectable)
                {
                    ((CertificateControl)control).Selected = control == sender;
                }
            }
        }

        /// <summary>
        /// Only recolours the card; grouping with sibling cards is done by SelectCertificate.
        /// </summary>
        public bool Selected
        {
            get { return _selected; }
            set {
                _selected = value;
                if (_selected)
                {
                    ForeColor = System.Drawing.Color.Black;
                    BackColor = System.Drawing.Color.AntiqueWhite;
                } else
                {
                    ForeColor = System.Drawing.Color.Black;
                    BackColor = System.Drawing.Color.White;
                }

            }
        }

        public void SetData(CertificateData data)
        {
            _data = data;
        }

        public CertificateData GetData()
        {
            return _data;
        }
        
        /// <summary>
        /// Does nothing until SetData has supplied data. Each row takes the next free label, so
        /// positions depend on the data. For example, with only a surname, INN and common name,
        /// those use label1 to label3, and issuer, validity and thumbprint follow in label4 to
        /// label6.
        /// </summary>
        public void DrawData()
        {
            if(_data != null)
            {
                for (int i = 0; i < 8; ++i)
                {
                    // Removing the handler before adding it keeps one subscription per label when
                    // DrawData runs again.
                    GetLabelByIndex(i).Click -= ClickChild;
                    GetLabelByIndex(i).Click += ClickChild;
                }

                int labelIndex = 0;
                if (_data.SubjectValues.TryGetValue("2.5.4.4", out string certAttr))
                {
                    // owner fio is available
                    string displayFio = "ФИО: " + certAttr;
                    if (_data.SubjectValues.TryGetValue("2.5.4.42", out certAttr))
                    {
                        displayFio += " " + certAttr;
                    }
                    GetLabelByIndex(labelIndex++).Text = displayFio;
                }
                if (_data.SubjectValues.TryGetValue("1.2.643.100.1", out certAttr))
                {
                    // general organization
                    string displayOgrn = "ОГРН: " + certAttr;
                    GetLabelByIndex(labelIndex++).Text = displayOgrn;
                }
                if (_data.SubjectValues.TryGetValue("1.2.643.100.5", out certAttr))
                {
                    // individual entrepeneur
                    string displayOgrnIp = "ОГРНИП: " + certAttr;
                    GetLabelByIndex(labelIndex++).Text = displayOgrnIp;
                }
                // The second key is read only when the first one is missing.
                if (_data.SubjectValues.TryGetValue("1.2.643.100.4", out certAttr) || _data.SubjectValues.TryGetValue("1.2.643.3.131.1.1", out certAttr))
                {
                    // owner inn
                    string displayInn = "ИНН: " + certAttr;
                    GetLabelByIndex(labelIndex++).Text = displayInn;
                }
                if (_data.SubjectValues.TryGetValue("2.5.4.3", out certAttr))
                {
                    // owner common name
                    string displayCn = "CN: " + certAttr;
                    GetLabelByIndex(labelIndex++).Text = displayCn;
                }
                if (_data.SubjectValues.TryGetValue("2.5.4.12", out certAttr))
                {
                    // owner title
                    string displayTitle = "Должность: " + certAttr;
                    GetLabelByIndex(labelIndex++).Text = displayTitle;
                }
                {
                    // Issuer
                    string displayIssuer = "Издатель: " + _data.Issuer;
                    GetLabelByIndex(labelIndex++).Text = displayIssuer;
                }

                {
                    // Validity period
                    string displayValidity = string.Format("Действует с {0} по {1}", _data.ValidFrom, _data.ValidTo);
                    GetLabelByIndex(labelIndex++).Text = displayValidity;
                }

                {
                    // thumbprint
                    string displayThumbprint = "Отпечаток: " + _data.Thumbprint;
                    GetLabelByIndex(labelIndex).Text = displayThumbprint;
                }

                // display view button
                pictCertificate.Image = Properties.Resources.icon_certificate_property_hover;
                // Keeps the icon 6 pixels inside the right edge; for example, a client width of
                // 399 gives a left of 361.
                pictCertificate.Left = ClientSize.Width - pictCertificate.Size.Width - 6;
                pictCertificate.Cursor = System.Windows.Forms.Cursors.Hand;
                pictCertificate.Click -= DisplayCertificate;
                pictCertificate.Click += DisplayCertificate;
            }

        }

        private void ClickChild(object sender, EventArgs e)
        {
            SelectCertificate(this, e);
        }

        /// <summary>
        /// Decodes the text found by thumbprint as Base64 certificate bytes and opens the standard
        /// Windows certificate dialog; a null or empty result shows nothing.
        /// </summary>
        private void DisplayCertificate(object sender, EventArgs e)
        {
            string certSource = PluginUtils.GetCertificateContent(_data.Thumbprint);
            if (!string.IsNullOrEmpty(certSource))
            {
                X509Certificate2 certItem = new X509Certificate2(Convert.FromBase64String(certSource));
                Cursor = Cursors.Default;
                X509Certificate2UI.DisplayCertificate(certItem);
            }
        }

        private Control GetLabelByIndex(int idx)
        {
            // Maps a zero-based index to the designer name, so 0 becomes label1; the string
            // indexer returns null if no child has that name.
            return Controls[string.Format("label{0}", idx + 1)];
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
            pictCertificate = new PictureBox();
            label1 = new Label();
            label2 = new Label();
            label3 = new Label();
            label4 = new Label();
            label5 = new Label();
            label6 = new Label();
            label7 = new Label();
            label8 = new Label();
            ((System.ComponentModel.ISupportInitialize)pictCertificate).BeginInit();
            SuspendLayout();
            // 
            // pictCertificate
            // 
            pictCertificate.Location = new System.Drawing.Point(366, 3);
            pictCertificate.Name = "pictCertificate";
            pictCertificate.Size = new System.Drawing.Size(32, 32);
            pictCertificate.TabIndex = 7;
            pictCertificate.TabStop = false;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(3, 3);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(35, 13);
            label1.TabIndex = 8;
            label1.Text = "label1";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(3, 23);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(35, 13);
            label2.TabIndex = 9;
            label2.Text = "label2";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(3, 43);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(35, 13);
            label3.TabIndex = 10;
            label3.Text = "label3";
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(3, 63);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(35, 13);
            label4.TabIndex = 11;
            label4.Text = "label4";
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(3, 83);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(35, 13);
            label5.TabIndex = 12;
            label5.Text = "label5";
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new System.Drawing.Point(3, 103);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(35, 13);
            label6.TabIndex = 13;
            label6.Text = "label6";
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new System.Drawing.Point(3, 123);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(35, 13);
            label7.TabIndex = 14;
            label7.Text = "label7";
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Location = new System.Drawing.Point(3, 143);
            label8.Name = "label8";
            label8.Size = new System.Drawing.Size(35, 13);
            label8.TabIndex = 15;
            label8.Text = "label8";
            // 
            // CertificateControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = System.Drawing.SystemColors.Window;
            BorderStyle = BorderStyle.FixedSingle;
            Controls.Add(label8);
            Controls.Add(label7);
            Controls.Add(label6);
            Controls.Add(label5);
            Controls.Add(label4);
            Controls.Add(label3);
            Controls.Add(label2);
            Controls.Add(label1);
            Controls.Add(pictCertificate);
            Name = "CertificateControl";
            Size = new System.Drawing.Size(401, 179);
            Click += SelectCertificate;
            ((System.ComponentModel.ISupportInitialize)pictCertificate).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
