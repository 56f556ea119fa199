/*
 * Gives each state object an id from a shared static counter taken under a lock, so ids run 0, 1,
 * 2 in creation order, and Equals compares those ids.
 */
using System;

namespace CyleNo.WinApp.BLL.Events
{
    public class AppState : IEquatable<AppState>
    {
        private static int _globalCounter = 0;
        private static object _locker = new object();

        public int id { get; private set; } //A dymanic state id to avoid C# generic problem

        public virtual bool Equals(AppState other)
        {
            return id == other.id;
        }

        public AppState()
        {
            lock (_locker)
            {
                id = _globalCounter;
                _globalCounter++;
            }
        }
    }
}
