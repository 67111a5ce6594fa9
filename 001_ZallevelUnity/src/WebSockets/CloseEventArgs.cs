/*
 * Event data for a closed WebSocket connection: Code and Reason are read from the wrapped
 * PayloadData on each access, and WasClean returns the flag passed in, which only this assembly
 * can construct.
 */
using System;

namespace Zallevel.Unity.WebSockets
{
    public class CloseEventArgs : EventArgs
    {
        private bool _clean;
        private PayloadData _payloadData;

        internal CloseEventArgs(PayloadData payloadData, bool clean)
        {
            _payloadData = payloadData;
            _clean = clean;
        }

        public ushort Code
        {
            get
            {
                return _payloadData.Code;
            }
        }

        public string Reason
        {
            get
            {
                return _payloadData.Reason;
            }
        }

        public bool WasClean
        {
            get
            {
                return _clean;
            }
        }
    }
}
