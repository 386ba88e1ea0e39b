/*
 * Runs the selected backups on one background thread, one folder after another, and refuses to
 * start, add or delete while that thread is alive. HandleRunBackup resets progress for the
 * selected entries and starts BackupDirectories. That method hands the server path to the
 * configured user, sends each selected folder through WSL's rsync, gives the path back to root,
 * runs the refresh and reports to the page through UIAction. HandleCancelBackup only asks WSL to
 * stop, and the worker loop notices this through WSL.Stopped.
 */
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Forms;

namespace BackupApp
{
    internal class BackupHandler
    {
        private BackupStorage _backupStorage;
        private Thread _backupThread;
        private WSL _wsl = new WSL();

        public BackupHandler(ObservableCollection<Backup> backups)
        {
            _backupStorage = new BackupStorage(backups);
            _wsl.Init();
        }

        private void HandleDirectory(Backup item)
        {
            item.Loading = "Visible";
            item.Value = 50;
            // Turns a Windows path that already uses forward slashes into its WSL mount path:
            // "C:/Users/x" becomes "/mnt/c" plus "/Users/x". The name needs at least a drive
            // letter and a colon.
            string SourcePath = "/mnt/" + char.ToLower(item.DirectoryName[0]) + item.DirectoryName.Substring(2, item.DirectoryName.Length - 2);

            if (item.Type == "Synchronize")
            {
                _wsl.RunRsync(SourcePath);
            }
            else
            {
                _wsl.RunRsyncWholeFile(SourcePath);
            }
            item.Value = 100;
            item.Loading = "Hidden";
        }

        private void BackupDirectories()
        {
            _wsl.ResetError();
            // The user name comes from the application properties that the settings page saves.
            // ChangeOwner is called before and after the loop, so the transfers run while that
            // user owns the server path.
            _wsl.ChangeOwner((string)System.Windows.Application.Current.Properties["user"]);
            foreach (var item in _backupStorage.GetBackups())
            {
                // After a Cancel the folders not yet reached are skipped, and the run ends as usual.
                if (item.Selected && !_wsl.Stopped)
                {
                    HandleDirectory(item);
                }
            }
            _wsl.ChangeOwner("root");
            UIAction.RunAction("OutAppend", "\nTransfer Finished\nRefreshing datas... ");
            _wsl.RefreshNextcloud();
            UIAction.RunAction("End");
        }

        public void HandleRunBackup()
        {
            if (_backupThread == null || !_backupThread.IsAlive)
            {
                UIAction.RunAction("Start");
                // Clears a Stopped flag left by an earlier Cancel before the worker starts;
                // otherwise every folder in this run would be skipped.
                _wsl.Resume();
                foreach (var item in _backupStorage.GetBackups())
                {
                    if (item.Selected)
                    {
                        item.Value = 0;
                        item.Visibility = "Visible";
                    }
                }

                // A new thread is made for each run, and the IsAlive check above keeps two runs
                // from overlapping.
                _backupThread = new Thread(BackupDirectories);
                _backupThread.Start();
            }
        }

        /// <summary>
        /// Ends the transfer that runs now and skips the rest of the run. It only sets a flag and
        /// ends a process, so the UI thread never waits on the worker.
        /// </summary>
        public void HandleCancelBackup()
        {
            if (_backupThread != null && _backupThread.IsAlive)
            {
                _wsl.Stop();
            }
        }

        public void HandleAddBackup()
        {
            if (_backupThread == null || !_backupThread.IsAlive)
            {
                using (var folderBrowserDialog = new FolderBrowserDialog())
                {
                    if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                    {
                        string selectedFolder = folderBrowserDialog.SelectedPath.Replace("\\", "/");
                        _backupStorage.AddBackup(selectedFolder);
                    }
                }
            }
        }

        public void HandleDeleteBackup(Backup item)
        {
            if (_backupThread == null || !_backupThread.IsAlive)
            {
                _backupStorage.DeleteBackup(item);
            }
        }
    }
}
