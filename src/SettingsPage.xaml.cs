/*
 * Shows and saves the connection settings kept in Application.Current.Properties, which WSL and
 * BackupHandler read when their commands run.
 */
using System.Windows;
using System.Windows.Controls;

namespace BackupApp
{
    public partial class SettingsPage : Page
    {
        public SettingsPage()
        {
            InitializeComponent();
            ip.Text = (string)Application.Current.Properties["ip"];
            user.Text = (string)Application.Current.Properties["user"];
            password.Password = (string)Application.Current.Properties["password"];
            pathServer.Text = (string)Application.Current.Properties["pathServer"];

            // Filling the password box above raises PasswordChanged, so the flag is cleared
            // afterwards and only what the user types counts.
            passwordChanged = false;
        }

        private void ClickButtonSave(object sender, RoutedEventArgs e)
        {
            Application.Current.Properties["ip"] = ip.Text;
            Application.Current.Properties["user"] = user.Text;
            // The stored password is replaced only after a non-empty value has been typed since
            // the page loaded or since the last save.
            if (passwordChanged)
            {
                Application.Current.Properties["password"] = password.Password;
                passwordChanged = false;
            }
            Application.Current.Properties["pathServer"] = pathServer.Text;
        }

        private void password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (!passwordChanged && !string.IsNullOrEmpty(((PasswordBox)sender).Password))
            {
                passwordChanged = true;
            }
        }

        private bool passwordChanged;
    }
}
