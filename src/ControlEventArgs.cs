/*
 * What Control.RaiseControlEvent hands to each ControlEvent subscriber: the text, the percent done,
 * the debug level and whether the text is meant for the user.
 */
using System;

namespace Bootstrap
{
    public class ControlEventArgs : EventArgs
    {
        public string DisplayString { get; private set; }
        public int PercentDone { get; private set; }
        public int DebugLevel { get; private set; }
        public bool Display { get; private set; }

        public ControlEventArgs(string DisplayString, int PercentDone, int DebugLevel, bool Display)
        {
            this.DisplayString = DisplayString;
            this.PercentDone = PercentDone;
            this.DebugLevel = DebugLevel;
            this.Display = Display;
        }
    }
}
