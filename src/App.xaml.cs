using System.Windows;
using XamlAnimatedGif;

namespace BackupApp
{
    public partial class App : Application
    {
    }
}
