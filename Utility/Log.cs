/*
 * Appends formatted lines to a log file. Nothing is written until setLogFile supplies a path.
 * Messages at a level above Level are dropped.
 */
using System;

namespace Utility
{
    public class Log
    {
        static string sFilePath = null;
        public static LogLevel Level = LogLevel.DEBUG;
        public static void Write(LogLevel level, string message, params Object[] args)
        {
            if (sFilePath == null) return;
            if (level > Level) return;         
            // Frame 1 is the method that called Write. Its line number is 0 when debug symbols are
            // unavailable.
            System.Diagnostics.StackFrame trace = new System.Diagnostics.StackFrame(1, true);
            // The message always goes through string.Format, so literal braces in it must be
            // doubled.
            string msg = string.Format(message, args);
            string my_info = string.Format("[{0}][{1}][{2}:{3} @ {4}] - {5}", 
                DateTime.Now.ToString(),
                level.ToString().PadLeft(5), 
                trace.GetMethod().Name, 
                trace.GetFileLineNumber().ToString().PadLeft(5),
                trace.GetMethod().DeclaringType,
                msg);
            Util.appendToFile(my_info, sFilePath);
        }

        public static void setLogFile(string path)
        {
            sFilePath = path;
        }

		public static string getLogFilePath()
		{
			return sFilePath;
		}
    }
}
