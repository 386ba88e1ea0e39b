/*
 * Binds the shared backup list to the page, forwards button clicks to a BackupHandler and
 * registers the "Start", "End", "OutAppend" and "OutSet" actions that the handler and WSL call
 * through UIAction. BackupStart changes controls directly, so it must run on the UI thread, as it
 * does when a click starts a run. The other three are called from the worker thread and post their
 * changes with Dispatcher.BeginInvoke. Row buttons and check boxes find their Backup through the
 * DataContext of the control that raised the event.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using XamlAnimatedGif;

namespace BackupApp
{
    public partial class BackupPage : Page
    {
        private Uri _running;

        private BackupHandler _backupHandler;


        BitmapImage _checked = new BitmapImage();

        public BackupPage(ObservableCollection<Backup> backups)
        {
            InitializeComponent();

            _backupHandler = new BackupHandler(backups);

            listBackups.ItemsSource = backups;

            _checked.BeginInit();
            _checked.UriSource = new Uri("/Images/Green-Check.png", UriKind.RelativeOrAbsolute);
            _checked.EndInit();

            // Shown as an animated image while a run lasts; BackupEnd clears it and shows the
            // check image instead.
            _running = new Uri($"/Images/loading.gif", UriKind.RelativeOrAbsolute);

            // Registered once per page. UIAction rejects a name that was already added, so
            // building a second page in the same process throws here.
            UIAction.AddAction("Start", BackupStart);
            UIAction.AddAction("End", BackupEnd);
            UIAction.AddAction("OutAppend", AppendOutputText);
            UIAction.AddAction("OutSet", SetOutputText);
        }

        private void BackupStart(string empty=null)
        {
            Backup.Content = "Running...";
            Backup.IsEnabled = false;
            Status.Visibility = Visibility.Visible;
            // Clears the check image left by an earlier run before the animation is set.
            Status.Source = null;

            AnimationBehavior.SetSourceUri(Status, _running);
        }

        private void BackupEnd(string empty=null)
        {
            Dispatcher.BeginInvoke(new Action(() => {
                _Output.Text +=  "Done\n";
                Backup.Content = "Backup";
                Backup.IsEnabled = true;
                AnimationBehavior.SetSourceUri(Status, null);
                Status.Source = _checked;
            }));
        }

        private void SetOutputText(string newContent)
        {
            Dispatcher.BeginInvoke(new Action(() => {
                _Output.Text = newContent;
            }));
        }

        private void AppendOutputText(string newContent)
        {
            Dispatcher.BeginInvoke(new Action(() => {
                _Output.Text += newContent;
            }));
        }

        private void ClickButtonBackup(object sender, RoutedEventArgs E)
        {
            _backupHandler.HandleRunBackup();
        }

        private void ClickButtonCancel(object sender, RoutedEventArgs E)
        {
            _backupHandler.HandleCancelBackup();
        }

        private void ClickButtonAddBackup(object sender, RoutedEventArgs E)
        {
            _backupHandler.HandleAddBackup();
        }

        private void ClickButtonDeleteBackup(object sender, RoutedEventArgs E)
        {
            Backup item = (Backup)((Button)sender).DataContext;
            _backupHandler.HandleDeleteBackup(item);
        }

        private void ClickButtonTypeBackup(object sender, RoutedEventArgs E)
        {
            Backup item = (Backup)((Button)sender).DataContext;
            // Flips between the two modes; any value other than "Synchronize" becomes
            // "Synchronize".
            item.Type = (item.Type == "Synchronize") ? "Overwrite" : "Synchronize";
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            Backup item = (Backup)((CheckBox)sender).DataContext;
            item.Selected = true;
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            Backup item = (Backup)((CheckBox)sender).DataContext;
            item.Selected = false;
        }
    }
}
