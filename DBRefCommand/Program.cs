/*
 * Command-line entry point that checks for a /config switch and a path, then hands the path to a
 * Utility and calls Register; bad usage or any exception prints a message and exits with code 9.
 */
namespace DBRef.Command {
    using System;

    class Program {
        private static Utility _ut;
        static void Main(string[] args) {
            try
            {
                string configFilePath;

                // Fewer than two arguments leaves no path after the switch, so it counts as bad
                // usage.
                if (args ==null || args.Length ==0 || args.Length ==1)
                {
                    ShowMessage();
                    Environment.Exit(9);
                    return;
                }

                // The switch is matched case-insensitively by prefix, so "/CONFIG" or
                // "/configfile" also pass.
                if (!args[0].ToLower().StartsWith("/config"))
                {
                    ShowMessage();
                    Environment.Exit(9);
                    return;
                }

                // Trims whitespace and removes every double quote, so ' "c:\My App.config" '
                // becomes c:\My App.config.
                configFilePath = args[1].TrimStart().TrimEnd().Replace("\"", string.Empty);

                _ut = new Utility(configFilePath);
                _ut.Register();



            }
            catch (Exception ex)
            {
                System.Console.WriteLine(string.Format("An error occurred. {2}Message: {0}{2}Details:{1}", ex.Message, ex.ToString(), System.Environment.NewLine));
                Environment.Exit(9);
                return;
            }
        }

        private static void ShowMessage()
        {
            string message = string.Format("Usage Information{0}DBRefCommand.exe /config c:\\MyApp.config",System.Environment.NewLine);
            System.Console.WriteLine(message);
        }
    }
}
