/*
 * Declares an exception type that carries no message or data of its own.
 */
using System;

namespace CyleNo.WinApp.BLL.Exceptions
{
    public class APIFailureException : Exception
    {
        public APIFailureException()
        {
        }
    }
}
