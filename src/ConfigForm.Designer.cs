namespace dalnotia
{
    partial class ConfigForm
    {
        /// <summary>
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonSave = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.textBoxUrl = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.textBoxInterval = new System.Windows.Forms.TextBox();
            this.buttonGetToken = new System.Windows.Forms.Button();
            this.autostartCheckBox = new System.Windows.Forms.CheckBox();
            this.btnAddClient = new System.Windows.Forms.Button();
            this.settingsFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(355, 470);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(120, 23);
            this.buttonSave.TabIndex = 0;
            this.buttonSave.Text = "Сохранить";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.saveSettings);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(18, 383);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(108, 13);
            this.label7.TabIndex = 3;
            this.label7.Text = "Web-адрес сервиса";
            // 
            // textBoxUrl
            // 
            this.textBoxUrl.Location = new System.Drawing.Point(132, 380);
            this.textBoxUrl.Name = "textBoxUrl";
            this.textBoxUrl.Size = new System.Drawing.Size(235, 20);
            this.textBoxUrl.TabIndex = 4;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(18, 419);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(122, 13);
            this.label8.TabIndex = 5;
            this.label8.Text = "Интервал опроса, сек.";
            // 
            // textBoxInterval
            // 
            this.textBoxInterval.Location = new System.Drawing.Point(146, 416);
            this.textBoxInterval.Multiline = true;
            this.textBoxInterval.Name = "textBoxInterval";
            this.textBoxInterval.Size = new System.Drawing.Size(61, 20);
            this.textBoxInterval.TabIndex = 6;
            this.textBoxInterval.Text = "30";
            this.textBoxInterval.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.textBoxInterval.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxInterval_KeyPress);
            // 
            // buttonGetToken
            // 
            this.buttonGetToken.Location = new System.Drawing.Point(12, 470);
            this.buttonGetToken.Name = "buttonGetToken";
            this.buttonGetToken.Size = new System.Drawing.Size(120, 23);
            this.buttonGetToken.TabIndex = 10;
            this.buttonGetToken.Text = "Перейти в ЛК";
            this.buttonGetToken.UseVisualStyleBackColor = true;
            this.buttonGetToken.Click += new System.EventHandler(this.getToken);
            // 
            // autostartCheckBox
            // 
            this.autostartCheckBox.AutoSize = true;
            this.autostartCheckBox.Location = new System.Drawing.Point(282, 419);
            this.autostartCheckBox.Name = "autostartCheckBox";
            this.autostartCheckBox.Size = new System.Drawing.Size(85, 17);
            this.autostartCheckBox.TabIndex = 11;
            this.autostartCheckBox.Text = "Автозапуск";
            this.autostartCheckBox.UseVisualStyleBackColor = true;
            // 
            // btnAddClient
            // 
            this.btnAddClient.Location = new System.Drawing.Point(183, 470);
            this.btnAddClient.Name = "btnAddClient";
            this.btnAddClient.Size = new System.Drawing.Size(120, 23);
            this.btnAddClient.TabIndex = 12;
            this.btnAddClient.Text = "Добавить настройку";
            this.btnAddClient.UseVisualStyleBackColor = true;
            this.btnAddClient.Click += new System.EventHandler(this.addClient);
            // 
            // settingsFlowLayoutPanel
            // 
            this.settingsFlowLayoutPanel.BackColor = System.Drawing.SystemColors.Window;
            this.settingsFlowLayoutPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.settingsFlowLayoutPanel.Location = new System.Drawing.Point(13, 32);
            this.settingsFlowLayoutPanel.Name = "settingsFlowLayoutPanel";
            this.settingsFlowLayoutPanel.Size = new System.Drawing.Size(462, 326);
            this.settingsFlowLayoutPanel.TabIndex = 13;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(14, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(103, 13);
            this.label1.TabIndex = 14;
            this.label1.Text = "Настройки обмена";
            // 
            // ConfigForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(489, 505);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.settingsFlowLayoutPanel);
            this.Controls.Add(this.btnAddClient);
            this.Controls.Add(this.autostartCheckBox);
            this.Controls.Add(this.buttonGetToken);
            this.Controls.Add(this.textBoxInterval);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.textBoxUrl);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.buttonSave);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Настройки службы АП СВЭД";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox textBoxUrl;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox textBoxInterval;
        private System.Windows.Forms.Button buttonGetToken;
        private System.Windows.Forms.CheckBox autostartCheckBox;
        private System.Windows.Forms.Button btnAddClient;
        private System.Windows.Forms.FlowLayoutPanel settingsFlowLayoutPanel;
        private System.Windows.Forms.Label label1;
    }
}
