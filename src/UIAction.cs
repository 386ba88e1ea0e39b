/*
 * Maps names to string-taking callbacks in a static dictionary, so code without a page reference
 * can still update the page; each callback runs on the caller's thread.
 */
using System;
using System.Collections.Generic;

namespace BackupApp
{
    static internal class UIAction
    {
        static public void AddAction(string actionName, Action<string> action)
        {
            actions.Add(actionName, action);
        } 

        static public void RunAction(string actionName, string arg = null)
        {
            actions[actionName]( arg );
        }

        static private Dictionary<string, Action<string>> actions = new Dictionary<string, Action<string>>();
    }
}
