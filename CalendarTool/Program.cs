/*
 * Loads the configuration stored under the user's roaming application data folder, lists each log
 * level with its numeric value next to the current setting, and saves the configuration again with
 * the number the user types.
 */
using System;
using Utility;
using System.IO;

namespace CalendarTool
{
    class Program
    {
        static void Main(string[] args)
        {
            Conf conf = new Conf();
            string roamingDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                + @"\OutlookSync";
            string confPath = roamingDir + @"\conf";
            if (!File.Exists(confPath))
            {
                Console.WriteLine("Please install outlook calendar sync and run for once first.");
                Console.ReadLine();
            }
            conf.loadFromFile(confPath);
            Console.WriteLine("Log level:");
            Console.WriteLine("{0}: {1}", (int)LogLevel.DEBUG, LogLevel.DEBUG);
            Console.WriteLine("{0}: {1}", (int)LogLevel.WARNING, LogLevel.WARNING);
            Console.WriteLine("{0}: {1}", (int)LogLevel.ERROR, LogLevel.ERROR);
            Console.WriteLine("{0}: {1}", (int)LogLevel.NONE, LogLevel.NONE);            
            Console.WriteLine("Current conf level: {0}", conf.nLogLevel);
            Console.Write("Change to: ");
            string loglevel = Console.ReadLine();
            // Pressing Enter with no input ends the program without saving, so the stored level
            // stays as it was.
            if(string.IsNullOrEmpty(loglevel))
            {
                return;
            }            
            // Non-numeric input makes Convert.ToInt32 throw before anything is saved.
            conf.nLogLevel = (LogLevel)Convert.ToInt32(loglevel);
            conf.saveToFile(confPath);            
        }
    }
}
