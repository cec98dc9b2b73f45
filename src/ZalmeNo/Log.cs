/*
 * Sends info and error messages to a log4net logger named ZalmeNo, so output depends on how
 * log4net is configured.
 */
using log4net;

namespace ZalmeNo
{
    public static class Log
    {
        private static readonly ILog Logger = LogManager.GetLogger("ZalmeNo");

        public static void Info(object message)
        {
            Logger.Info(message);
        }

        public static void Error(object message)
        {
            Logger.Error(message);
        }
    }
}
