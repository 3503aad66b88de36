namespace dalnotia
{
    partial class PincodeForm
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

        private void InitializeComponent()
        {
            this.buttonOK = new System.Windows.Forms.Button();
            this.textBoxPincode = new System.Windows.Forms.TextBox();
            this.txtClientUuid = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(272, 37);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // textBoxPincode
            // 
            this.textBoxPincode.Location = new System.Drawing.Point(12, 40);
            this.textBoxPincode.Name = "textBoxPincode";
            this.textBoxPincode.Size = new System.Drawing.Size(215, 20);
            this.textBoxPincode.TabIndex = 1;
            this.textBoxPincode.UseSystemPasswordChar = true;
            this.textBoxPincode.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.checkEnterKeyPress);
            // 
            // txtClientUuid
            // 
            this.txtClientUuid.AutoSize = true;
            this.txtClientUuid.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.txtClientUuid.Location = new System.Drawing.Point(12, 9);
            this.txtClientUuid.Name = "txtClientUuid";
            this.txtClientUuid.Size = new System.Drawing.Size(51, 20);
            this.txtClientUuid.TabIndex = 2;
            this.txtClientUuid.Text = "label1";
            // 
            // PincodeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(359, 71);
            this.Controls.Add(this.txtClientUuid);
            this.Controls.Add(this.textBoxPincode);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PincodeForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Введите ПИН-код ЭП";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.TextBox textBoxPincode;
        private System.Windows.Forms.Label txtClientUuid;
    }
}
