/*
 * Loads four encrypted connection settings and a list of backup folders from a text file into
 * application-wide properties and a shared collection, and writes them back when the window
 * closes. The window swaps a backup page and a settings page in one content host. BackupPage gets
 * the same collection object that is saved on close, so changes made through it persist. The file
 * holds four encrypted lines, then one plain "directory;type" line for each backup.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel; 
using System.Windows;
using System.Windows.Controls; 
using System.Collections.Generic;

namespace BackupApp
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Both pages are built once and reused, so switching between them keeps each page's state.
        /// </summary>
        private SettingsPage settingsPage;
        private BackupPage backupPage;

        /// <summary>
        /// Properties.Add throws if a key already exists, so this can run only once for each
        /// application instance.
        /// </summary>
        private void GetUserDatas()
        {
            // These empty defaults keep the casts in Window_Closing valid when the file is missing
            // or too short.
            Application.Current.Properties.Add("ip", "");
            Application.Current.Properties.Add("user", "");
            Application.Current.Properties.Add("password", "");
            Application.Current.Properties.Add("pathServer", "");

            try
            {
                string[] lines = File.ReadAllLines(pathUser);
                // A file with fewer than four lines is ignored, which leaves the empty defaults
                // and an empty _backups.
                if (lines.Count() >= 4)
                {
                    Application.Current.Properties["ip"] = StringCipher.Decrypt(lines[0], "PASSPHRASE_PLACEHOLDER");
                    Application.Current.Properties["user"] = StringCipher.Decrypt(lines[1], "PASSPHRASE_PLACEHOLDER");
                    Application.Current.Properties["password"] = StringCipher.Decrypt(lines[2], "PASSPHRASE_PLACEHOLDER");
                    Application.Current.Properties["pathServer"] = StringCipher.Decrypt(lines[3], "PASSPHRASE_PLACEHOLDER");

                    // This replaces the field's initial empty collection, which is why the
                    // constructor must load data before it builds BackupPage.
                    _backups = new ObservableCollection<Backup>(lines.Skip(4).Select(line =>
                    {
                        // Each line after the fourth must read "directory;type". The type follows
                        // the last ';', as a folder name may hold one. A line without ';' throws.
                        int split = line.LastIndexOf(';');
                        // Each loaded backup starts selected, with its progress hidden and at
                        // zero.
                        return new Backup()
                        {
                            DirectoryName = line.Substring(0, split),
                            Visibility = "Hidden",
                            Value = 0,
                            Loading = "Hidden",
                            Selected = true,
                            Type = line.Substring(split + 1)
                        };
                    }));
                }
            }
            catch (FileNotFoundException)
            {
            }
        }

        /// <summary>
        /// A relative path, so it resolves against the process's current working directory.
        /// </summary>
        private string pathUser = "user.txt";
        private ObservableCollection<Backup> _backups = new ObservableCollection<Backup>();
        public MainWindow()
        {
            InitializeComponent();
            GetUserDatas();
            backupPage = new BackupPage(_backups);
            settingsPage = new SettingsPage();
            this.Main.Content = backupPage;
        }

        private void ClickButtonSettings(object sender, RoutedEventArgs e)
        {
            this.Main.Content = settingsPage;
        }

        private void ClickButtonMain(object sender, RoutedEventArgs e)
        {
            this.Main.Content = backupPage;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            List<string> userDatas = new List<string>();
            userDatas.Add(StringCipher.Encrypt((string)Application.Current.Properties["ip"], "PASSPHRASE_PLACEHOLDER"));
            userDatas.Add(StringCipher.Encrypt((string)Application.Current.Properties["user"], "PASSPHRASE_PLACEHOLDER"));
            userDatas.Add(StringCipher.Encrypt((string)Application.Current.Properties["password"], "PASSPHRASE_PLACEHOLDER"));
            userDatas.Add(StringCipher.Encrypt((string)Application.Current.Properties["pathServer"], "PASSPHRASE_PLACEHOLDER"));
            // Empty when no usable file was read and no folder was added, and then only the four
            // settings lines are written.
            userDatas.AddRange(_backups.Select(item => item.DirectoryName + ";" + item.Type));
            File.WriteAllText(pathUser, "");
            // Settings lines go out encrypted and backup lines in plain text, the same layout
            // GetUserDatas reads back.
            File.WriteAllLines(pathUser, userDatas.ToArray());
        }
    }
}
