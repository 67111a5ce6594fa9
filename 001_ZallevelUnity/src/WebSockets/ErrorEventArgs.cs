/*
 * Event data for a WebSocket error, holding a message and an optional exception; the one-argument
 * constructor passes null, so handlers must check Exception before using it.
 */
using System;

namespace Zallevel.Unity.WebSockets
{
    public class ErrorEventArgs : EventArgs
    {
        private Exception _exception;
        private string _message;

        internal ErrorEventArgs(string message)
            : this(message, null)
        {
        }

        internal ErrorEventArgs(string message, Exception exception)
        {
            _message = message;
            _exception = exception;
        }

        public Exception Exception
        {
            get
            {
                return _exception;
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }
        }
    }
}
