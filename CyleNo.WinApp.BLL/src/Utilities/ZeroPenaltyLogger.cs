using System;
using System.Linq;
using log4net;

namespace CyleNo.WinApp.BLL.Utilities
{
    /// <summary>
    /// log4net calls that build their message only when the level is on, so a level that is off
    /// costs no more than its check.
    /// </summary>
    public static class ZeroPenaltyLogger
    {
        public static void ZPDebug(this ILog logger, Func<string> message)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug(message());
            }
        }

        public static void ZPError(this ILog logger, Exception ex)
        {
            if (logger.IsErrorEnabled)
            {
                logger.Error(ex.Message, ex);
            }
        }

        public static void ZPError(this ILog logger, Func<string> message)
        {
            if (logger.IsErrorEnabled)
            {
                logger.Error(message());
            }
        }

        public static void ZPFatal(this ILog logger, Func<string> message)
        {
            if (logger.IsFatalEnabled)
            {
                logger.Fatal(message());
            }
        }

        /// <summary>
        /// Logs e.g. "Fail to delete a file/dir { name: a.txt, error: ... }".
        /// </summary>
        public static void PrettyError(this ILog logger, string title, Func<TupleList<string, object>> details)
        {
            if (logger.IsErrorEnabled)
            {
                logger.Error(title + " { " + string.Join(", ", details().Select(x => x.Item1 + ": " + x.Item2)) + " }");
            }
        }

        /// <summary>
        /// Logs e.g. "Acquired a write lock. [c:\u\a.txt, 1]".
        /// </summary>
        public static void PrettyDebug(this ILog logger, string title, params string[] values)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug(title + " [" + string.Join(", ", values) + "]");
            }
        }
    }
}
