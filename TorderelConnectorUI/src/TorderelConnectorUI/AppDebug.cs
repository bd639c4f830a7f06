/*
 * Asks the developer to pick a debug mode in a dialog and returns matching command-line arguments,
 * which CommandlineParser reads when a debug build starts without arguments.
 */
using DE.Zalritec.Torderel.ConnectorUI.Windows;
using System;

namespace TorderelConnectorUI
{
    public static class AppDebug
    {
        public static string[] Environment()
        {
            string[] args = Array.Empty<string>();
            var selector = new DebugSelector();
            selector.ShowDialog();
            DebugSettings settings = selector.Settings;
            string jsonFile = settings.JsonFile;
            if (settings.Result == DebugSelectorResult.CONFIG)
            {
                // Configuration mode takes no file; only signature and workflow modes pass the
                // selected JSON file.
                args = new string[] { "egal", "/config" };
            }
            else if (settings.Result == DebugSelectorResult.SIGNATURE)
            {
                args = new string[] { "egal", "/signature", jsonFile };
            }
            else if (settings.Result == DebugSelectorResult.WORKFLOW)
            {
                args = new string[] { "egal", "/workflow", jsonFile };
            }
            else
            {
                // Any other result ends the process here, so the empty array is never returned.
                System.Environment.Exit(0);
            }
            return args;
        }
    }
}
