// Stand-in for Windows' certificate dialog (X509Certificate2UI in System.Security), compiled into
// the program only when not building on Windows: Mono has no such dialog. Shows the certificate's
// subject, issuer, serial number, validity and thumbprint in a modal Windows Forms dialog.
using System.Drawing;
using System.Windows.Forms;

namespace System.Security.Cryptography.X509Certificates
{
    public static class X509Certificate2UI
    {
        public static void DisplayCertificate(X509Certificate2 certificate)
        {
            using (Form form = new Form())
            {
                TextBox text = new TextBox();
                text.Multiline = true;
                text.ReadOnly = true;
                text.ScrollBars = ScrollBars.Vertical;
                text.Dock = DockStyle.Fill;
                text.Text = string.Join(Environment.NewLine, new[] {
                    "Субъект: " + certificate.Subject,
                    "Издатель: " + certificate.Issuer,
                    "Серийный номер: " + certificate.SerialNumber,
                    string.Format("Действует с {0} по {1}", certificate.NotBefore, certificate.NotAfter),
                    "Отпечаток: " + certificate.Thumbprint
                });
                Button ok = new Button();
                ok.Text = "ОК";
                ok.DialogResult = DialogResult.OK;
                ok.Dock = DockStyle.Bottom;
                form.Text = "Сертификат";
                form.ClientSize = new Size(520, 200);
                form.StartPosition = FormStartPosition.CenterScreen;
                form.AcceptButton = ok;
                form.CancelButton = ok;
                form.Controls.Add(text);
                form.Controls.Add(ok);
                form.ShowDialog();
            }
        }
    }
}
