@echo off
rem Installs what BackupApp runs through wsl.exe: the Windows Subsystem for Linux, then
rem sshpass, rsync and ssh inside its default (Debian or Ubuntu) distribution.
rem Run it as administrator. When Windows asks for a restart after the first step, restart,
rem finish the distribution's first start, then run this file again.

wsl --install
wsl -u root apt-get update
wsl -u root apt-get install -y sshpass rsync openssh-client
pause
