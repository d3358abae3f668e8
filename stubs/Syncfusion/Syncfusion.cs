// Stand-in for the Syncfusion WinForms library, which is paid and not used here: the members that
// the plug-in 008 calls. SfForm is a plain Form; the licence provider refuses every key.
using System.Windows.Forms;

namespace Syncfusion.WinForms.Controls
{
    public class SfForm : Form
    {
    }
}

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>No key is valid here: it says so in a message box, and the program goes on.</summary>
        public static void RegisterLicense(string licenseKey)
        {
            MessageBox.Show("The Syncfusion license key is not valid; no key is accepted here.", "Syncfusion License");
        }
    }
}
