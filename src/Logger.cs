/*
 * Appends timestamped, levelled text lines to one log file in the directory of the executing
 * assembly. The static Log overloads take the subsystem name on each call, while the instance
 * overloads use the name given to the constructor. Every overload opens the file, writes, flushes
 * and closes it within one call, so no state carries over between calls apart from the shared
 * stream field. Overloads without a level write INFO, and overloads that take an exception also
 * write its source, message and stack trace, then a blank line.
 */
using System;
using System.IO;
using System.Reflection;

namespace ClinicalHelpdeskConnector
{
    internal class Logger
    {
        /// <summary>
        /// One static field is shared by every instance and every static call. Each call reopens
        /// the file in append mode and closes it again, also when a write fails.
        /// </summary>
        protected static volatile StreamWriter m_LogStream;
        /// <summary>
        /// Resolved once, when the type initializes, from the assembly's code base URI; LocalPath
        /// turns escaped characters such as %20 back into a plain directory name.
        /// </summary>
        protected static string ApplicationPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase).LocalPath);
        /// <summary>
        /// This field is not readonly, so a derived class may assign it, and every overload reads
        /// it at call time, so any later writes follow the new path.
        /// </summary>
        protected static string LOG_FILE_PATH = ApplicationPath + "//LORVIRA.log";

        /// <summary>
        /// Subsystem label that the instance overloads use in place of the system argument taken by
        /// the static overloads.
        /// </summary>
        protected string m_System;

        /// <summary>
        /// The member name returned by ToString is written as the level column, so passing WARN
        /// puts "WARN" in the line.
        /// </summary>
        public enum LogType
        {
            INFO,
            WARN,
            ERROR,
            FATAL,
            DEBUG
        }

        public Logger(String system)
        {
            m_System = system;
        }


        /// <summary>
        /// For Log("started", "Sync") the line is the local time in the current culture's default
        /// format, two spaces, then "INFO Sync: started". Any exception from opening or writing the
        /// file is caught and discarded, so the caller never sees it.
        /// </summary>
        public static void Log(String log, String system)
        {
            try
            {
                using (m_LogStream = File.AppendText(LOG_FILE_PATH))
                {
                    m_LogStream.WriteLine(DateTime.Now + "  " + Logger.LogType.INFO.ToString() + " " + system + ": " + log);
                    m_LogStream.Flush();
                    m_LogStream.Close();
                }

            }
            catch (Exception e)
            {
                
            }
        }

        /// <summary>
        /// Writes three lines: the message with the exception's Source and Message in parentheses,
        /// "Stacktrace: " plus the trace, and an empty separator line. A null e throws inside the
        /// try after the file is opened, so the file is closed and nothing is written.
        /// </summary>
        public static void Log(String log, String system, Exception e)
        {
            try
            {
                using (m_LogStream = File.AppendText(LOG_FILE_PATH))
                {
                    m_LogStream.WriteLine(DateTime.Now + "  " + Logger.LogType.INFO.ToString() + " " + system + ": " + log + " (" + e.Source + ": " + e.Message + ")");
                    m_LogStream.WriteLine("Stacktrace: " + e.StackTrace);
                    m_LogStream.WriteLine("");
                    m_LogStream.Flush();
                    m_LogStream.Close();
                }

            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Same single-line format as the two-argument overload, with the given level in place of
        /// INFO.
        /// </summary>
        public static void Log(String log, String system, Logger.LogType type)
        {
            try
            {
                using (m_LogStream = File.AppendText(LOG_FILE_PATH))
                {
                    m_LogStream.WriteLine(DateTime.Now + "  " + type.ToString() + " " + system + ": " + log);
                    m_LogStream.Flush();
                    m_LogStream.Close();
                }

            }
            catch (Exception e)
            {
                
            }
        }

        public static void Log(String log, String system, Exception e, Logger.LogType type)
        {
            try
            {
                using (m_LogStream = File.AppendText(LOG_FILE_PATH))
                {
                    m_LogStream.WriteLine(DateTime.Now + "  " + type.ToString() + " " + system + ": " + log + " (" + e.Source + ": " + e.Message + ")");
                    m_LogStream.WriteLine("Stacktrace: " + e.StackTrace);
                    m_LogStream.WriteLine("");
                    m_LogStream.Flush();
                    m_LogStream.Close();
                }

            }
            catch (Exception ex)
            {
                
            }
        }


        /// <summary>
        /// Gives the same output as the static Log(log, m_System); being virtual lets a derived
        /// logger replace the instance path without changing static callers.
        /// </summary>
        public virtual void Log(String log)
        {
            try
            {
                using (m_LogStream = File.AppendText(LOG_FILE_PATH))
                {
                    m_LogStream.WriteLine(DateTime.Now + "  " + Logger.LogType.INFO.ToString() + " " + m_System + ": " + log);
                    m_LogStream.Flush();
                    m_LogStream.Close();
                }

            }
            catch (Exception e)
            {
                
            }
        }

        public virtual void Log(String log, Logger.LogType type)
        {
            try
            {
                using (m_LogStream = File.AppendText(LOG_FILE_PATH))
                {
                    m_LogStream.WriteLine(DateTime.Now + "  " + type.ToString() + " " + m_System + ": " + log);
                    m_LogStream.Flush();
                    m_LogStream.Close();
                }

            }
            catch (Exception e)
            {
                
            }
        }

        public virtual void Log(String log, Exception e)
        {
            try
            {
                using (m_LogStream = File.AppendText(LOG_FILE_PATH))
                {
                    m_LogStream.WriteLine(DateTime.Now + "  " + Logger.LogType.INFO.ToString() + " " + m_System + ": " + log + " (" + e.Source + ": " + e.Message + ")");
                    m_LogStream.WriteLine("Stacktrace: " + e.StackTrace);
                    m_LogStream.WriteLine("");
                    m_LogStream.Flush();
                    m_LogStream.Close();
                }

            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Instance counterpart of the four-argument static overload, labelled with m_System
        /// instead of a system argument.
        /// </summary>
        public virtual void Log(String log, Exception e, Logger.LogType type)
        {
            try
            {
                using (m_LogStream = File.AppendText(LOG_FILE_PATH))
                {
                    m_LogStream.WriteLine(DateTime.Now + "  " + type.ToString() + " " + m_System + ": " + log + " (" + e.Source + ": " + e.Message + ")");
                    m_LogStream.WriteLine("Stacktrace: " + e.StackTrace);
                    m_LogStream.WriteLine("");
                    m_LogStream.Flush();
                    m_LogStream.Close();
                }

            }
            catch (Exception ex)
            {
                
            }
        }

        ~Logger()
        {
            ;
        }


    }
}
