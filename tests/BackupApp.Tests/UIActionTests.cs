/*
 * Checks that a name registered with UIAction.AddAction runs its delegate with RunAction's
 * argument, and that running an unregistered name throws KeyNotFoundException.
 */
using System.Collections.Generic;
using BackupApp;
using Xunit;

namespace BackupApp.Tests
{
    public class UIActionTests
    {
        [Fact]
        public void RunActionHandsTheRegisteredActionItsArgumentAndRefusesUnknownNames()
        {
            // Stays null unless the registered lambda runs.
            string received = null;
            UIAction.AddAction("TestOutSet", arg => received = arg);

            UIAction.RunAction("TestOutSet", "Photos/a.jpg");

            Assert.Equal("Photos/a.jpg", received);
            Assert.Throws<KeyNotFoundException>(() => UIAction.RunAction("TestUnknown"));
        }
    }
}
