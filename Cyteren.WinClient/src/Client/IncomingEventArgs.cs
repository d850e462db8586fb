/*
 * Carries a dictionary of named parameters with an event; the constructor stores the dictionary it
 * is given, and Param can later read or replace it.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Cyteren.WinClient.Client
{
    public class IncomingEventArgs : EventArgs
    {
        private IDictionary<String, Object> _param;
        public IDictionary<String, Object> Param
        {
            get { return _param; }
            set { _param = value; }
        }

        public IncomingEventArgs(IDictionary<String, Object> param)
        {
            this._param = param;
        }
    }
}
