using log4net;
using CyleNo.WinApp.BLL.Utilities;
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace CyleNo.WinApp.BLL.Events
{
    /// <summary>
    /// one type of sync activities
    /// Decoupling asynchronous logging.
    /// This is the thread safe implementation
    /// </summary>
    public class SingletonServiceCenter<T>
        : ServiceCenter<T>
        where T : class, IEquatable<T>
    {
        private static ILog _logger = LogManager.GetLogger("CyleNo.WinApp.BLL.Events");
        public T _lastEvent;

        public SingletonServiceCenter()
            : base()
        {
            this._rep = null;
            this._lastEvent = null;
        }

        public override void Clear()
        {
            this._lastEvent = null;
        }

        /// <summary>
        /// No item is stored: this class only forwards events, and a value equal to _lastEvent is
        /// dropped. It always returns true. Calls from several threads run one at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override bool Enqueue(T obj)
        {
            bool retVal = true;

            // Avoid too many duplicated messages coming in
            if (this._lastEvent != null && this._lastEvent.Equals(obj))
            {
                return retVal;
            }

            // The message is built in a lambda, so ToString runs only when debug logging is
            // enabled.
            ZeroPenaltyLogger.ZPDebug(_logger, () => "Propagate an event: " + obj.ToString());
            this._lastEvent = obj;
            ActivityEventArgs args = new ActivityEventArgs(obj);
            this.OnNewActivity(args);

            return retVal;
        }
    }
}
