/*
 * Runs the backup's Linux commands through wsl.exe: rsync over ssh for each folder, and ssh
 * commands on the server for ownership and a file rescan, all through sshpass with the saved
 * settings. Output and error lines arrive on process event threads and are turned into page text
 * through UIAction. All errors of a run are gathered in _errorOutput until ResetError clears them.
 * Stop, SetTransfer and End share a lock, so a Cancel ends the rsync that runs now, or the next
 * one as soon as it starts, and Stopped tells the caller's loop to go no further.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;

namespace BackupApp
{
    public class WSL
    {


        /// <summary>
        /// _actualDir is the last segment of the source folder; _actualSubDir is the last output
        /// line that began with it and is shown as the current file.
        /// </summary>
        private string _actualSubDir;
        private string _errorOutput;
        private string _actualDir;
        private Process _transfer;
        /// <summary>
        /// Volatile because the UI thread writes it in Stop while the worker reads it through
        /// Stopped without the lock.
        /// </summary>
        private volatile bool _stopped;
        void p_OutputDataReceivedRsync(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                string newContent;
                // Lines that begin with the folder name are taken as file paths and kept as the
                // header, and any other line, such as a progress figure, is shown under the latest
                // header. Example: with _actualDir "x", the line "x/a.txt" becomes the header and
                // the next progress line is shown beneath it.
                if (e.Data.StartsWith(_actualDir))
                {
                    _actualSubDir = e.Data;
                    newContent = _actualSubDir + "\n\n\n\n" + _errorOutput;
                }
                else
                {
                    newContent = _actualSubDir + "\n\n" + e.Data + "\n\n" + _errorOutput;
                }
                // OutSet replaces the whole output box, so the errors gathered so far are added
                // again on every update to keep them visible.
                UIAction.RunAction("OutSet", newContent);
            }
        }
        void p_OutputDataReceivedRsyncWholeFile(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                string newContent;
                if (e.Data.StartsWith(_actualDir))
                {
                    _actualSubDir = e.Data;
                    newContent = _actualSubDir + "\n\n\n\n" + _errorOutput;
                }
                else
                {
                    newContent = _actualSubDir + "\n\n" + e.Data + "\n\n" + _errorOutput;
                }
                UIAction.RunAction("OutSet", newContent);
            }
        }

        void p_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                // Kept for later OutSet updates and also appended at once, since the next output
                // line replaces the box.
                _errorOutput = _errorOutput + " ERROR: " + e.Data + "\n";
                UIAction.RunAction("OutAppend", " ERROR: " + e.Data + "\n");
            }
        }

        private static string Quote(object value)
        {
            // Quotes a value for a POSIX shell by wrapping it in single quotes and turning each
            // quote inside into '\''. Example: a'b becomes 'a'\''b', and null becomes ''.
            return "'" + (value?.ToString() ?? "").Replace("'", "'\\''") + "'";
        }

        public void RunRsync(string dirbackup)
        {
            // Example: "/mnt/c/Users/x" gives "x".
            _actualSubDir = _actualDir = dirbackup.Split('/').Last();
            try
            {
                Process p = new Process();
                p.StartInfo.FileName = "wsl.exe";
                // sshpass -e reads the password from SSHPASS, which WSLENV hands on to WSL, so it
                // stays off every command line.
                p.StartInfo.EnvironmentVariables["SSHPASS"] = (string)Application.Current.Properties["password"];
                p.StartInfo.EnvironmentVariables["WSLENV"] = "SSHPASS";
                // --delete removes server files that are missing from the source. The ssh options
                // set the port, no terminal, the aes128-ctr cipher, no compression and no X11
                // forwarding.
                p.StartInfo.Arguments =
                    "sshpass -e " +
                    $"rsync -a --numeric-ids --progress --delete " +
                    $"-e \"ssh -p {_sshPort} -T -c aes128-ctr -o Compression=no -x\" " +
                    $"{Quote(dirbackup)} " +
                    $"{Quote(Application.Current.Properties["user"])}@" +
                    $"{Quote(Application.Current.Properties["ip"])}:" +
                    $"{Quote(Application.Current.Properties["pathServer"])}";


                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.CreateNoWindow = true;
                p.OutputDataReceived += new DataReceivedEventHandler(p_OutputDataReceivedRsync);
                p.ErrorDataReceived += new DataReceivedEventHandler(p_ErrorDataReceived);
                p.Start();
                // Registered only after Start, so a Stop never calls Kill on a process that has
                // not started yet.
                SetTransfer(p);
                // WaitForExit with no timeout also waits for both redirected streams to end, so
                // the handlers have seen the last lines before it returns.
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                p.WaitForExit();
                // Cleared under the lock before Dispose, so Stop cannot end a process that has
                // already been disposed.
                SetTransfer(null);
                p.Dispose();
            }
            catch (Exception ex)
            {
                // A failure here, such as wsl.exe not starting, replaces the gathered errors and
                // the output box with this message, and the worker then goes on to the next
                // folder.
                _errorOutput = $" ERROR: {ex.Message}\n" +
                    $" Please make sure you have Windows Subsystem installed\n" +
                    $" and run GetWsl.bat to fix this error\n";
                UIAction.RunAction("OutSet", _errorOutput);
            }
        }

        public void RunRsyncWholeFile(string dirbackup)
        {
            _actualSubDir = _actualDir = dirbackup.Split('/').Last();
            try
            {
                Process p = new Process();
                p.StartInfo.FileName = "wsl.exe";
                p.StartInfo.EnvironmentVariables["SSHPASS"] = (string)Application.Current.Properties["password"];
                p.StartInfo.EnvironmentVariables["WSLENV"] = "SSHPASS";
                // --whole-file sends each changed file in full instead of using rsync's delta
                // transfer.
                p.StartInfo.Arguments =
                    "sshpass -e " +
                    $"rsync -a --numeric-ids --progress --delete --whole-file " +
                    $"-e \"ssh -p {_sshPort} -T -c aes128-ctr -o Compression=no -x\" " +
                    $"{Quote(dirbackup)} " +
                    $"{Quote(Application.Current.Properties["user"])}@" +
                    $"{Quote(Application.Current.Properties["ip"])}:" +
                    $"{Quote(Application.Current.Properties["pathServer"])}";


                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.CreateNoWindow = true;
                p.OutputDataReceived += new DataReceivedEventHandler(p_OutputDataReceivedRsyncWholeFile);
                p.ErrorDataReceived += new DataReceivedEventHandler(p_ErrorDataReceived);
                p.Start();
                SetTransfer(p);
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                p.WaitForExit();
                SetTransfer(null);
                p.Dispose();
            }
            catch (Exception ex)
            {
                _errorOutput = $" ERROR: {ex.Message}\n" +
                    $" Please make sure you have Windows Subsystem installed\n" +
                    $" and run GetWsl.bat to fix this error\n";
                UIAction.RunAction("OutSet", _errorOutput);
            }
        }

        public void RefreshNextcloud()
        {
            try
            {
                Process p = new Process();
                p.StartInfo.FileName = "wsl.exe";
                p.StartInfo.EnvironmentVariables["SSHPASS"] = (string)Application.Current.Properties["password"];
                p.StartInfo.EnvironmentVariables["WSLENV"] = "SSHPASS";
                // The whole remote command is a single quoted word, so ssh passes it unchanged for
                // the server's shell to run.
                p.StartInfo.Arguments =
                    "sshpass -e " +
                    $"ssh -p {_sshPort} " +
                    $"{Quote(Application.Current.Properties["user"])}@" +
                    $"{Quote(Application.Current.Properties["ip"])} " +
                    Quote("sudo -S nextcloud.occ files:scan --all");
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardInput = true;
                p.Start();
                // sudo -S reads the password from ssh's input, so it stays off the server's
                // command line. Raw UTF-8 with "\n" as sudo expects, whatever the local encoding.
                byte[] password = Encoding.UTF8.GetBytes(Application.Current.Properties["password"] + "\n");
                p.StandardInput.BaseStream.Write(password, 0, password.Length);
                // Closing the input ends ssh's stdin, so sudo reaches end of input instead of
                // waiting for more.
                p.StandardInput.Close();
                p.WaitForExit();
                p.Dispose();
            }
            catch (Exception ex)
            {
                _errorOutput = $"ERROR: {ex.Message}\n" +
                    $" Please make sure you have Windows Subsystem installed\n" +
                    $"and run GetWsl.bat to fix this error\n";
                UIAction.RunAction("OutSet", _errorOutput);
            }
        }

        public void ChangeOwner(string newOwner)
        {
            try
            {
                Process p = new Process();
                p.StartInfo.FileName = "wsl.exe";
                p.StartInfo.EnvironmentVariables["SSHPASS"] = (string)Application.Current.Properties["password"];
                p.StartInfo.EnvironmentVariables["WSLENV"] = "SSHPASS";
                // Nested quoting: the owner and path are quoted for the server's shell, then the
                // whole command is quoted again so it reaches ssh as one word. Example:
                // ChangeOwner("root") sends sudo -S chown -R 'root':'root' followed by the quoted
                // path.
                p.StartInfo.Arguments =
                    "sshpass -e " +
                    $"ssh -p {_sshPort} " +
                    $"{Quote(Application.Current.Properties["user"])}@" +
                    $"{Quote(Application.Current.Properties["ip"])} " +
                    Quote($"sudo -S chown -R {Quote(newOwner)}:{Quote(newOwner)} " +
                    $"{Quote(Application.Current.Properties["pathServer"])}");
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardInput = true;
                p.Start();
                byte[] password = Encoding.UTF8.GetBytes(Application.Current.Properties["password"] + "\n");
                p.StandardInput.BaseStream.Write(password, 0, password.Length);
                p.StandardInput.Close();
                p.WaitForExit();
                p.Dispose();
            }
            catch (Exception ex)
            {
                _errorOutput = $"ERROR: {ex.Message}\n" +
                    $" Please make sure you have Windows Subsystem installed\n" +
                    $"and run GetWsl.bat to fix this error\n";
                UIAction.RunAction("OutSet", _errorOutput);
            }
        }

        public void Init()
        {
            _actualSubDir = "";
            // Starts the shared strings empty so the output handlers never concatenate or compare
            // against null before a run sets them.
            _errorOutput = "";
            _actualDir = "";
        }

        /// <summary>
        /// True from a Stop until the next Resume.
        /// </summary>
        public bool Stopped
        {
            get { return _stopped; }
        }

        /// <summary>
        /// Ends the rsync that runs now, and any that starts before the next Resume.
        /// </summary>
        public void Stop()
        {
            lock (this)
            {
                // A second Cancel does nothing, so the same process is not killed twice.
                if (!_stopped)
                {
                    _stopped = true;
                    if (_transfer != null)
                    {
                        End(_transfer);
                    }
                }
            }
        }

        public void Resume()
        {
            // Called before each run starts; without it, one Cancel would keep ending transfers in
            // every later run.
            _stopped = false;
        }

        /// <summary>
        /// Keeps the rsync that runs now so Stop can end it; one started just after a Stop is
        /// ended at once.
        /// </summary>
        private void SetTransfer(Process p)
        {
            lock (this)
            {
                _transfer = p;
                if (_stopped && p != null)
                {
                    End(p);
                }
            }
        }

        /// <summary>
        /// The process may be exiting on its own, and then there is nothing left to end.
        /// </summary>
        private static void End(Process p)
        {
            try
            {
                p.Kill();
            }
            catch (InvalidOperationException)
            {
            }
            catch (Win32Exception)
            {
            }
        }

        public void ResetError()
        {
            // Called at the start of each run so errors from an earlier run are not shown again.
            _errorOutput = "";
        }

        /// <summary>
        /// Passed to ssh -p in every rsync and ssh command.
        /// </summary>
        string _sshPort = "2000";
    }
}
