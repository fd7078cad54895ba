/*
 * Turns the process command line into two switches: -uninstall sets Uninstall and
 * -ignoreRunningInstances sets IgnoreRunningInstances, while any other argument is ignored.
 */
using System;

namespace DotVVM.Integration.VisualStudio.Installer.Providers
{
    public class AppConfiguration
    {

        public AppConfiguration()
        {
            // Parsing runs on construction, so both flags are already set when the object is
            // returned.
            ParseCommandLineArgs(Environment.GetCommandLineArgs());
        }

        public void ParseCommandLineArgs(string[] attributes)
        {
            try
            {
                // 0 is executable path
                for (var i = 1; i < attributes.Length; i++)
                {
                    switch (attributes[i])
                    {
                        case "-uninstall":
                            // Neither setter reads a value or advances i, so each switch takes
                            // exactly one argument slot, and repeating a switch just sets its flag
                            // again.
                            SetUninstall(attributes, ref i);
                            break;
                        case "-ignoreRunningInstances":
                            SetIgnoreRunningInstances(attributes, ref i);
                            break;
                    }
                    
                }
            }
            catch (Exception)
            {
                // Any exception while parsing prints a red message to standard error and ends the
                // process with exit code 1.
                Console.ForegroundColor = ConsoleColor.Red;
                Console.Error.WriteLine("Invalid command line arguments!");
                Environment.Exit(1);
            }
        }

        private void SetUninstall(string[] attributes, ref int i)
        {
            Uninstall = true;
        }

        public bool Uninstall { get; set; }

        private void SetIgnoreRunningInstances(string[] attributes, ref int i)
        {
            IgnoreRunningInstances = true;
        }
       public bool IgnoreRunningInstances { get; set; }
    }
}
