/*
 * Modal PIN prompt that shows a client identifier. Pressing Enter in the text box or clicking OK
 * closes it with DialogResult.OK, and GetPincode then returns the typed text.
 */
using System.Windows.Forms;

namespace dalnotia
{
    public partial class PincodeForm : Form
    {
        public PincodeForm()
        {
            InitializeComponent();
            ActiveControl = textBoxPincode;
        }

        public string GetPincode()
        {
            return textBoxPincode.Text;
        }

        private void checkEnterKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)13)
            {
                DialogResult = DialogResult.OK;
            }
        }

        public void SetClientUuid(string text)
        {
            txtClientUuid.Text = text;
        }
    }
}
