/*
 * Drives ConfigForm and its dialogs on the thread Ui.Run provides. Each test lists the dialogs it
 * expects as (form type name, action) steps in the order they open, hands them to Ui.Answer before
 * the click that opens them, and asserts the returned scope's Done once the click returns.
 * AddClient scripts the client dialog, the certificate selection and the confirmation, and
 * EnterPin answers the PIN prompt; SigningRunTests uses EnterPin as well. Certificates come from
 * Samples, where org-pin needs PIN 1234 and org-nopin needs none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace dalnotia.Tests
{
    public class FormTests
    {
        [Fact]
        public void SettingsFormStaysOpenWithoutUrlAndKeepsTheIntervalAtTen()
        {
            Ui.Run(() =>
            {
                using (var form = new ConfigForm())
                {
                    form.Show();
                    // With an empty URL, Save must leave DialogResult at None, so the form stays
                    // open.
                    form.SetUrl("");
                    Ui.Find<Button>(form, "buttonSave").PerformClick();
                    Assert.Equal(DialogResult.None, form.DialogResult);

                    form.SetUrl(Samples.PortalUrl);
                    // An interval of 5 is accepted, but GetInterval then gives 10.
                    Ui.Find<TextBox>(form, "textBoxInterval").Text = "5";
                    Ui.Find<Button>(form, "buttonSave").PerformClick();
                    Assert.Equal(DialogResult.OK, form.DialogResult);
                    Assert.Equal(10, form.GetInterval());
                }
            });
        }

        [Fact]
        public void AddedClientGetsItsChosenCertificateAndPin()
        {
            Ui.Run(() =>
            {
                // org-pin has a PIN, so the PIN prompt follows the three client steps as a fourth
                // step, and 1234 ends up in EnteredPin under the org token.
                using (var form = new ConfigForm())
                using (var dialogs = Ui.Answer(AddClient(Samples.OrgToken.ToString(), "org-pin").Append(EnterPin("1234")).ToArray()))
                {
                    form.SetUrl(Samples.PortalUrl);
                    form.Show();
                    Ui.Find<Button>(form, "btnAddClient").PerformClick();

                    Assert.True(dialogs.Done);
                    Assert.Equal(Samples.Certificate("org-pin").Thumbprint, form.GetCertificateData()[Samples.OrgToken].Thumbprint);
                    Assert.Equal("1234", form.EnteredPin[Samples.OrgToken]);
                    // One added client gives exactly one card in the settings panel.
                    Assert.Single(Ui.Find<FlowLayoutPanel>(form, "settingsFlowLayoutPanel").Controls);
                }
            });
        }

        [Fact]
        public void AddClientRefusesABadTokenAClientWithoutCertificatesAnExpiredOneAndADuplicate()
        {
            Ui.Run(() =>
            {
                var messages = new List<string>();
                // read records the message box text and closes the box with OK; cancel closes the
                // client dialog, so the next click starts afresh.
                Action<Form> read = box => { messages.Add(Ui.MessageText(box)); box.DialogResult = DialogResult.OK; };
                Action<Form> cancel = dialog => dialog.DialogResult = DialogResult.Cancel;
                using (var form = new ConfigForm())
                {
                    form.SetUrl(Samples.PortalUrl);
                    // The org token is configured beforehand, which the fourth attempt needs in
                    // order to reach the duplicate check.
                    form.SetCertificateData(new Dictionary<Guid, CertificateData> { [Samples.OrgToken] = Samples.Certificate("org-nopin") });
                    form.Show();
                    var steps = new List<(string, Action<Form>)>();
                    // A malformed token, and then a GUID that finds no certificates, are refused
                    // before any selection dialog. Only the first client step of each is scripted,
                    // followed by the message and a cancel.
                    steps.Add(AddClient("not-a-guid", null)[0]);
                    steps.AddRange(new[] { ("MessageBoxForm", read), ("ClientConfigForm", cancel) });
                    steps.Add(AddClient("fc547e41-198f-4e4a-9d03-76899ece5266", null)[0]);
                    steps.AddRange(new[] { ("MessageBoxForm", read), ("ClientConfigForm", cancel) });
                    // The person token reaches the selection, but person-expired is refused after
                    // confirming, and the client dialog stays until cancelled.
                    steps.AddRange(AddClient(Samples.PersonToken.ToString(), "person-expired"));
                    steps.AddRange(new[] { ("MessageBoxForm", read), ("ClientConfigForm", cancel) });
                    // The duplicate attempt ends with its message alone; the script has no cancel
                    // step after it.
                    steps.AddRange(AddClient(Samples.OrgToken.ToString(), "org-nopin"));
                    steps.Add(("MessageBoxForm", read));

                    using (var dialogs = Ui.Answer(steps.ToArray()))
                    {
                        // One click per scripted attempt; the message texts are checked in the
                        // same order.
                        for (int i = 0; i < 4; i++)
                            Ui.Find<Button>(form, "btnAddClient").PerformClick();
                        Assert.True(dialogs.Done);
                    }
                    Assert.Equal(new[] {
                        "Пожалуйста, укажите корректный токен.",
                        "Не обнаружены соответствующие токену сертификаты.",
                        "Пожалуйста, выберите корректный сертификат.",
                        "Настройки для токена " + Samples.OrgToken + " уже существуют."
                    }, messages);
                    // Only the preloaded org entry remains after the four refusals.
                    Assert.Single(form.GetCertificateData());
                }
            });
        }

        [Fact]
        public void EditedClientGetsTheNewlyChosenCertificate()
        {
            Ui.Run(() =>
            {
                CertificateData stored = Samples.Certificate("org-nopin");
                string shown = null;
                var steps = AddClient(Samples.OrgToken.ToString(), "org-pin");
                Action<Form> choose = steps[0].Item2;
                // Wrapping the first step records which certificate the edit dialog shows before
                // the new choice. The test can then check that the dialog opens with the stored
                // org-nopin and ends with org-pin.
                steps[0] = ("ClientConfigForm", client =>
                {
                    shown = Ui.Find<CertificateControl>(client, "clientCertificateControl").GetData().Thumbprint;
                    choose(client);
                });
                using (var form = new ConfigForm())
                using (var dialogs = Ui.Answer(steps.Append(EnterPin("1234")).ToArray()))
                {
                    form.SetUrl(Samples.PortalUrl);
                    form.SetCertificateData(new Dictionary<Guid, CertificateData> { [Samples.OrgToken] = stored });
                    form.Show();
                    // The edit icon is a PictureBox, which has no PerformClick, so the click goes
                    // through Ui.Click.
                    Ui.Click(Ui.Find<PictureBox>(form, "pictEdit"));

                    Assert.True(dialogs.Done);
                    Assert.Equal(stored.Thumbprint, shown);
                    Assert.Equal(Samples.Certificate("org-pin").Thumbprint, form.GetCertificateData()[Samples.OrgToken].Thumbprint);
                    Assert.Equal("1234", form.EnteredPin[Samples.OrgToken]);
                }
            });
        }

        [Fact]
        public void DeleteIconRemovesTheClientOnlyOnceConfirmedAndItCanBeAddedAgain()
        {
            Ui.Run(() =>
            {
                using (var form = new ConfigForm())
                {
                    form.SetUrl(Samples.PortalUrl);
                    form.Show();
                    // org-nopin has no PIN, so the three client steps make up the whole script.
                    using (Ui.Answer(AddClient(Samples.OrgToken.ToString(), "org-nopin")))
                        Ui.Find<Button>(form, "btnAddClient").PerformClick();
                    // Answering No to the confirmation must keep the client; answering Yes removes
                    // both the entry and its card.
                    using (Ui.Answer(("MessageBoxForm", box => box.DialogResult = DialogResult.No)))
                        Ui.Click(Ui.Find<PictureBox>(form, "pictDelete"));
                    Assert.Single(form.GetCertificateData());

                    using (Ui.Answer(("MessageBoxForm", box => box.DialogResult = DialogResult.Yes)))
                        Ui.Click(Ui.Find<PictureBox>(form, "pictDelete"));
                    Assert.Empty(form.GetCertificateData());
                    Assert.Empty(Ui.Find<FlowLayoutPanel>(form, "settingsFlowLayoutPanel").Controls);

                    // Adding the same token again must succeed, so the delete left nothing the
                    // duplicate check would find.
                    using (var dialogs = Ui.Answer(AddClient(Samples.OrgToken.ToString(), "org-nopin")))
                    {
                        Ui.Find<Button>(form, "btnAddClient").PerformClick();
                        Assert.True(dialogs.Done);
                    }
                    Assert.Single(Ui.Find<FlowLayoutPanel>(form, "settingsFlowLayoutPanel").Controls);
                }
            });
        }

        [Fact]
        public void CertificateIconShowsTheCertificateFromThePlugin()
        {
            Ui.Run(() =>
            {
                CertificateData cert = Samples.Certificate("org-token");
                string shown = null;
                using (var form = new ConfigForm())
                using (var dialogs = Ui.Answer(("Form", viewer => { shown = viewer.Controls.OfType<TextBox>().Single().Text; viewer.Close(); })))
                {
                    form.SetCertificateData(new Dictionary<Guid, CertificateData> { [Samples.OrgToken] = cert });
                    form.Show();
                    // The shown text is checked for the thumbprint and for the issuer name the
                    // sample store gives this certificate.
                    Ui.Click(Ui.Find<PictureBox>(form, "pictCertificate"));

                    Assert.True(dialogs.Done);
                    Assert.Contains(cert.Thumbprint, shown);
                    Assert.Contains("Тестовый УЦ", shown);
                }
            });
        }

        internal static (string, Action<Form>) EnterPin(string pin)
        {
            // Types the PIN and confirms; it is used for accepted and rejected PINs alike.
            return ("PincodeForm", form =>
            {
                Ui.Find<TextBox>(form, "textBoxPincode").Text = pin;
                Ui.Find<Button>(form, "buttonOK").PerformClick();
            });
        }

        /// <summary>
        /// The steps of the client dialog: the token, Выбрать сертификат, the named container in
        /// the selection dialog (when there is one), Принять изменения.
        /// </summary>
        static (string, Action<Form>)[] AddClient(string token, string container)
        {
            return new (string, Action<Form>)[] {
                ("ClientConfigForm", client => {
                    Ui.Find<TextBox>(client, "textBoxToken").Text = token;
                    Ui.Find<Button>(client, "btnChooseCertificate").PerformClick();
                }),
                ("SelectCertificateForm", select => {
                    // Every card is set, so only the card whose container matches is selected and
                    // any earlier selection is cleared; button1 then confirms the choice.
                    foreach (CertificateControl card in Ui.Find<FlowLayoutPanel>(select, "flowCertLayoutPanel").Controls)
                        card.Selected = card.GetData().Container == container;
                    Ui.Find<Button>(select, "button1").PerformClick();
                }),
                ("ClientConfigForm", client => Ui.Find<Button>(client, "btnApplyChanges").PerformClick()),
            };
        }
    }
}
