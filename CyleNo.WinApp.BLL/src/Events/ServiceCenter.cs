using System;
using System.Collections;
using System.Collections.Generic;
using CyleNo.WinApp.BLL.Utilities;

namespace CyleNo.WinApp.BLL.Events
{
    /// <summary>
    /// ServiceCenter is an generic collection holding the objects of type T. Its name reflects the
    /// fact that the instance of this might be shared freely among some service handlers.
    /// 
    /// It likely is the presentation interface that you would want to use. Each T object is supposed
    /// to represent a good snapshot of a sync activity.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class ServiceCenter<T>
    {
        /// <summary>
        /// Subclasses assign their own store here; ActivityQueue exposes it without copying.
        /// </summary>
        protected IEnumerable _rep;

        /// <summary>
        /// Rule of thumb: keep the max element count to be 10
        /// </summary>
        private const int _activitiesUpperbound = 10;


        /// <summary>
        /// List of handlers which binded to this instance of service center
        /// </summary>
        private List<ActivityEventHandler> _eventHandlers;

        /// <summary>
        /// event  the ActivityQueue has changed its members
        /// </summary>
        public event ActivityEventHandler activityEventHandler;

        /// <summary>
        /// Constructor that takes no arguments.
        /// </summary>
        public ServiceCenter()
        {
            _eventHandlers = new List<ActivityEventHandler>();
        }

        public IEnumerable ActivityQueue
        {
            get { return _rep; }
        }

        /// <summary>
        /// Allow the external corporations to monitor and fire on the changing propatation.
        /// To avoid the issue of the potential memory leaking, an inner structure of list will
        /// be maintained so that users can safely unregister the events that they're registered.
        /// The users are optional to use UnSubscribe() to reset the handler of the instance of 
        /// service center.
        /// </summary>
        /// <param name="handler">a pointer to the external event handle</param>
        public virtual void Subscribe(ActivityEventHandler handler)
        {
            // The handler is also kept in a list so that UnSubscribe can detach every handler
            // added through this method.
            this.activityEventHandler += handler;
            this._eventHandlers.Add(handler);
        }


        public virtual void UnSubscribe()
        {
            foreach (var ev in _eventHandlers)
            {
                // Only handlers added via Subscribe are removed; handlers added straight to the
                // event (like SyncActivityService's serializer) remain.
                this.activityEventHandler -= ev;
            }

            _eventHandlers.Clear();
        }

        /// <summary>
        /// Callbacks on raising the OnNewActivity event
        /// </summary>
        /// <param name="e">The coupling between doer and the listeners</param>
        protected virtual void OnNewActivity(ActivityEventArgs e)
        {
            // Copying to a local first avoids a race with a handler being removed between the null
            // check and the call.
            ActivityEventHandler handler = activityEventHandler;
            if (handler != null)
            {
                handler(this, e.subject);
            }
        }

        #region APIs

        public abstract void Clear();
        public abstract bool Enqueue(T obj);

        #endregion

        #region Data Types

        /// <summary>
        /// ActivityEventArgs is used to carry the payload that is the activity.
        /// So far the primary payload is SyncActivity.
        /// </summary>
        public class ActivityEventArgs : EventArgs
        {
            public T subject;
            /// <summary>
            /// Only allow the explicit factory function to create the instance of 
            /// SyncActivityEventArgs class.
            /// </summary>
            /// 
            /// <param name="obj"></param>
            public ActivityEventArgs(T obj)
            {
                subject = obj;
            }
        }

        /// <summary>
        /// Each UI based program likely has only one shared instance of this.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="obj"></param>
        public delegate void ActivityEventHandler(object sender, T obj);

        #endregion Data Types
    }
}
