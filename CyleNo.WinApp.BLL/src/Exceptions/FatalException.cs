using System;
using System.Runtime.Serialization;

namespace CyleNo.WinApp.BLL.Exceptions
{
    /// <summary>
    /// This Exception is for NXdive Internal useage only.
    /// </summary>
    [Serializable]
    public class FatalException : Exception, ISerializable
    {
        /// <summary>
        /// Marked serializable, but it has no serialization constructor and no message.
        /// </summary>
        public FatalException()
        {
        }
    }
}
