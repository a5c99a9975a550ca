/*
 * Event arguments holding a success flag, log text and a result object; the defaults are false,
 * empty and null.
 */
using System;

namespace SolveTor
{
    public class CompletedBkOpArgs : EventArgs
    {
        public bool success;
        public string log;
        public object obj;

        public CompletedBkOpArgs()
        {
            this.success = false;
            this.log = "";
            this.obj = null;
        }
    }
}
