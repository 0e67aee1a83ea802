/*
 * Implements the MvvmCross trace interface with methods that do nothing with the tag, level or
 * message they receive. Setup installs it as the debug trace, so any tracing sent through it is
 * dropped.
 */
using System;
using System.Diagnostics;
using MvvmCross.Platform.Platform;

namespace TellaVan.Droid
{
    public class DebugTrace : IMvxTrace
    {
        public void Trace(MvxTraceLevel level, string tag, Func<string> message)
        {
        }

        public void Trace(MvxTraceLevel level, string tag, string message)
        {
        }

        public void Trace(MvxTraceLevel level, string tag, string message, params object[] args)
        {
            try
            {
            }
            catch (FormatException)
            {
                Trace(MvxTraceLevel.Error, tag, "Exception during trace of {0} {1}", level, message);
            }
        }
    }
}
