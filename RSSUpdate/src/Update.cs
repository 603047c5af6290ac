/*
 * Runs either a check of site references against disk (given --verify) or an update of all sites
 * that reports progress to both the console and the log. Any other argument, or any exception,
 * ends the process with exit code 1; otherwise it exits with 0.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

using com.ellerix.rss;

using log4net;

namespace com.ellerix.updates {
	public class Update {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [STAThread]
		static public void Main(String[] args) {
			try {
				bool validateOnly = false;

				foreach(String arg in args) {
                    if (arg.Equals("--verify"))
                    {
                        validateOnly = true;
                    }
                    else
                    {
						System.Console.WriteLine("Invalid command line argument: " + arg);
						// Exits before RSSConfig is initialized, so this message goes only to the
						// console.
						Environment.Exit(1);
					}
                } // for

                RSSConfig.initialize("RSSUpdate");

				Sites sites = new Sites();
				if (validateOnly)
				{
                    log.Info("Starting reference verification");
					sites.verifyReferencesAgainstDisk();
                }
                else
                {
                    // Both reporters are wrapped in one MultiUpdateProgress and passed together to
                    // sites.update.
                    MultiUpdateProgress mup = new MultiUpdateProgress();
                    mup.add(new ConsoleUpdate());
                    mup.add(new LogUpdate());
                    sites.update(mup);
                }
            }
			catch (Exception e) {
                log.Fatal("Uncaught Exception: " + e.Message, e);
                Environment.Exit(1);
            }
			// Reached only when no exception occurred, because the catch block has already exited
			// with code 1.
			Environment.Exit(0);
		}
	}
}
