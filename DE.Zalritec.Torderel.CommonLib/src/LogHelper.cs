/*
 * Finds the log file path from the first file appender on the log4net root logger. Returns an
 * empty string when none is attached. The repository is assumed to be a Hierarchy, and the cast
 * throws otherwise.
 */
using log4net.Appender;
using log4net.Repository.Hierarchy;
using System;
using System.Linq;

namespace DE.Zalritec.Torderel.CommonLib
{
    public static class LogHelper
    {
        public static string GetLoggerFile()
        {
            var hierarchy = (Hierarchy)log4net.LogManager.GetRepository();
            var fileAppender = hierarchy.Root.Appenders.OfType<FileAppender>().FirstOrDefault();
            if (fileAppender == null)
            {
                return String.Empty;
            }
            return fileAppender.File;
        }
    }
}
