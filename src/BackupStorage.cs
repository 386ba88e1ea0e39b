/*
 * Wraps the observable backup list that the page binds to, so adding or removing an entry here
 * updates the list view. New entries start unselected, hidden, at zero progress and in
 * "Synchronize" mode.
 */
using System.Collections.ObjectModel;

namespace BackupApp
{
    internal class BackupStorage
    {
        private ObservableCollection<Backup> _backups;

        public BackupStorage(ObservableCollection<Backup> backups)
        {
            _backups = backups; 
        }

        public ObservableCollection<Backup> GetBackups() 
        { 
            return _backups;
        }

        public void AddBackup(string dirname)
        {
            _backups.Add(
                new Backup
                {
                    DirectoryName = dirname,
                    Value = 0,
                    Visibility = "Hidden",
                    Loading = "Hidden",
                    Selected = false,
                    Type = "Synchronize"
                }
            );
        }

        public void DeleteBackup(Backup item) 
        { 
            // Remove does nothing when the item is not in the list.
            _backups.Remove(item);
        }
    }
}
