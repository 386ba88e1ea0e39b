using System.Collections.ObjectModel;
using BackupApp;
using Xunit;

namespace BackupApp.Tests
{
    public class BackupHandlerTests
    {
        /// <summary>
        /// The page and its handler share one list, as MainWindow hands it on; on a first start it
        /// is empty.
        /// </summary>
        [Fact]
        public void AddedFolderStartsUnselectedInSynchronizeAndDeleteTakesItOff()
        {
            var backups = new ObservableCollection<Backup>();
            var handler = new BackupHandler(backups);
            new BackupStorage(backups).AddBackup("D:/Photos");

            Backup added = Assert.Single(backups);
            Assert.Equal("D:/Photos", added.DirectoryName);
            Assert.False(added.Selected);
            Assert.Equal("Synchronize", added.Type);
            Assert.Equal("Hidden", added.Visibility);
            Assert.Equal("Hidden", added.Loading);

            handler.HandleDeleteBackup(added);
            Assert.Empty(backups);
        }

        /// <summary>
        /// With no backup running, a click on Cancel must neither throw on the UI thread nor stop
        /// anything.
        /// </summary>
        [Fact]
        public void CancelWithoutRunningBackupDoesNothing()
        {
            new BackupHandler(new ObservableCollection<Backup>()).HandleCancelBackup();
        }
    }
}
