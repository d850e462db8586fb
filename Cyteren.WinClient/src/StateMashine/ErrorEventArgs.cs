/*
 * Event data that carries an Errors value, set once in the constructor and read through
 * ErrorEvents.
 */
using System;

namespace Cyteren.WinClient.StateMashine
{
    internal class ErrorEventArgs : EventArgs
    {
        private Errors _errorEvents;

        public Errors ErrorEvents
        {
            get { return _errorEvents; }
        }

        public ErrorEventArgs(Errors errorEvents)
        {
            _errorEvents = errorEvents;
        }
    }
}
