/*
 * Modal picker that lists certificate controls in a vertical, scrolling panel. The caller adds
 * each control with AddControl, shows the dialog, and on OK reads the chosen certificate through
 * GetCertificateData.
 */
using System;
using System.Windows.Forms;

namespace dalnotia
{
    public partial class SelectCertificateForm : Form
    {
        private CertificateData _certificate = null;

        public SelectCertificateForm()
        {
            InitializeComponent();

            flowCertLayoutPanel.AutoScroll = true;
            flowCertLayoutPanel.FlowDirection = FlowDirection.TopDown;
            flowCertLayoutPanel.WrapContents = false;
        }

        /// <summary>
        /// Sizes the control to the panel's client width less 24 pixels and has it draw its data
        /// before it joins the list.
        /// </summary>
        public void AddControl(Control ctl)
        {
            ctl.Left = flowCertLayoutPanel.ClientRectangle.Left;
            ctl.Width = flowCertLayoutPanel.ClientSize.Width - 24;

            (ctl as CertificateControl).DrawData();
            flowCertLayoutPanel.Controls.Add(ctl);
        }

        /// <summary>
        /// The first selected control wins, and setting DialogResult closes the modal dialog; with
        /// nothing selected the dialog stays open.
        /// </summary>
        private void OnChoose(object sender, EventArgs e)
        {
            foreach (CertificateControl ctl in flowCertLayoutPanel.Controls)
            {
                if (ctl.Selected)
                {
                    _certificate = ctl.GetData();
                    this.DialogResult = DialogResult.OK;
                    break;
                }
            }
        }

        public CertificateData GetCertificateData()
        {
            return _certificate;
        }
    }
}
