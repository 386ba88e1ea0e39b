/*
 * Holds one backup entry's folder path, progress, visibility strings, selection and transfer mode,
 * and raises PropertyChanged with the property's name on every set, even when the value is
 * unchanged, so bound views refresh. BackupStorage creates the entries. The page's check boxes and
 * type button change Selected and Type, and BackupHandler's worker thread writes progress and
 * visibility during a run.
 */
using System.ComponentModel;

namespace BackupApp
{
    public class Backup : INotifyPropertyChanged
    {

        private string directoryName;
        /// <summary>
        /// Visibility and Loading hold names such as "Visible" or "Hidden" as plain strings, and
        /// BackupStorage starts both at "Hidden".
        /// </summary>
        private string visibility;
        /// <summary>
        /// Progress from 0 to 100: BackupHandler sets 0 when a run starts, 50 when this folder's
        /// transfer begins and 100 when it ends.
        /// </summary>
        private int value;
        private string loading;
        private bool selected;
        /// <summary>
        /// Either "Synchronize" or "Overwrite"; BackupHandler runs the whole-file rsync for any
        /// value other than "Synchronize".
        /// </summary>
        private string type;


        public string DirectoryName
        {
            get { return directoryName; }

            set
            {
                directoryName = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("DirectoryName"));
                }
            }
        }

        public string Visibility
        {
            get { return visibility; }

            set
            {
                visibility = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Visibility"));
                }
            }
        }

        public int Value
        {
            get { return value; }

            set
            {
                this.value = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Value"));
                }
            }
        }

        public string Loading
        {
            get { return loading; }

            set
            {
                loading = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Loading"));
                }
            }
        }

        public bool Selected
        {
            get { return selected; }

            set
            {
                selected = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
                }
            }
        }

        public string Type
        {
            get { return type; } 

            set
            {
                type = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Type"));
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
