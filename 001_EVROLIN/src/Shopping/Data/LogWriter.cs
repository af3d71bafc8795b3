using System;
using System.Configuration;
using System.IO;

namespace Shopping.Data
{
    public class LogWriter
    {
        // Variables
        private static string tempPath = string.Empty;
        private static string logprefix = string.Empty;

        //debug, info, error
        public enum Level
        {
            Debug, Error, Info
        }

        /// <summary>
        /// Constructor loads the config information and call the logwritter. 
        /// Logging should always be enclosed in a try-catch block 
        /// no code relies on logging to succeed or fail
        /// </summary>
        /// <param name="logMessage"></param>
        public LogWriter(Level level, string logMessage)
        {
            LogWrite(level, logMessage);
        }

        /// <summary>
        /// Logs the exception, with its stack trace, at the error level.
        /// </summary>
        public LogWriter(Exception ex)
        {
            LogWrite(Level.Error, ex.ToString());
        }

        /// <summary>
        /// Creates file name, stream writer. 
        /// Creates the file if it doesn’texist. 
        /// Writes the log message. 
        /// </summary>
        /// <param name="logMessage"></param>
        public static void LogWrite(Level level, string logMessage)
        {
            string logEnabled = "false";
            string logfilePrefix = "";

            if (level == Level.Debug)
            {
                logEnabled = ConfigurationManager.AppSettings["debuglogenabled"];
                logfilePrefix = "debug_";
            }
            if (level == Level.Error)
            {
                logEnabled = ConfigurationManager.AppSettings["errorlogenabled"];
                logfilePrefix = "error_";
            }
            if (level == Level.Info)
            {
                logEnabled = ConfigurationManager.AppSettings["infologenabled"];
                logfilePrefix = "info_";
            }
            // Logging runs only when the setting for the level equals "true" in any letter case; a
            // missing setting disables it.
            if (string.Compare(logEnabled, "true", true) == 0)
            {
                tempPath = ConfigurationManager.AppSettings["logdir"];
                // Without a logdir setting the system temp folder is used.
                if (string.IsNullOrEmpty(tempPath)) tempPath = Path.GetTempPath();

                logprefix = ConfigurationManager.AppSettings["logprefix"];
                if (string.IsNullOrEmpty(tempPath)) logprefix = "";

                try
                {
                    // One file per prefix, level and day, for example log_error_2024_05_01.txt
                    // with an empty prefix; any write failure is swallowed.
                    using (StreamWriter w = File.AppendText(Path.Combine(tempPath, logprefix + "log_" + logfilePrefix + DateTime.Now.ToString("yyyy_MM_dd") + ".txt")))
                    {
                        Log(logMessage, w);
                    }
                }
                catch
                {
                    //do not do anything. logging does not effect any app function
                }                
            }            
        }

        /// <summary>
        /// Writes a string as a line to the specified TextWriter
        /// </summary>
        /// <param name="logMessage"></param>
        /// <param name="txtWriter"></param>
        public static void Log(string logMessage, TextWriter txtWriter)
        {
            try
            {
                // Each entry starts on a new line with the local time and date, then the message
                // on its own line.
                txtWriter.Write("\r\n: ");
                txtWriter.WriteLine("{0} {1}", DateTime.Now.ToLongTimeString(), DateTime.Now.ToLongDateString());
                txtWriter.WriteLine(" :{0}", logMessage);
            }
            catch
            {                
            }
        }
    }
}
