/*
 * Warns the user about a server certificate and returns the choice through the Yes or No dialog
 * result set up in the designer. A critical alert hides Yes and relabels No as OK, so the user can
 * only decline. SetMessages fills the detail list after construction.
 */
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Evdenia.Properties;

namespace Evdenia.Communication.Tcp;

public partial class CertificateAlertDialog : Form
{
    private readonly X509Certificate2 _certificate;

    public CertificateAlertDialog(bool critical, string hostName, X509Certificate2 certificate)
    {
        InitializeComponent();
        _certificate = certificate;
        ServerNameLabel.Text = Strings.ServerName + ": " + hostName;
        // A null certificate leaves the name empty after the colon.
        CertificateNameLabel.Text = Strings.CertificateName + ": " +
                                    certificate?.GetNameInfo(X509NameType.SimpleName, false);
        if (critical)
        {
            StatusIconPictureBox.BackgroundImage = Resources.StatusSecurityCritical_32x;
            HeadingLabel.Text = Strings.CertificateValidationError;
            BottomLabel.Text = Strings.CantStartEncryptedCommunication;
            YesButton.Visible = false;
            NoButton.Text = @"OK";
        }
    }

    public void SetMessages(System.Collections.Generic.List<string> messages)
    {
        // Items are joined with no separator, so each message must carry its own line break to
        // appear on a separate line.
        MessagesTextBox.Text = string.Join(string.Empty, from message in messages select @"- " + message);
    }

    private void viewCertificateButton_Click(object sender, System.EventArgs e)
    {
        // Passing Handle makes this dialog the owner of the certificate window.
        X509Certificate2UI.DisplayCertificate(_certificate, Handle);
    }
}
