/*
 * Writes messages, errors and warnings to the System.Diagnostics trace listeners, each under its
 * own category string. Null or empty text is dropped, so no blank trace lines are written.
 */
using System;
using System.Diagnostics;

namespace BrineRel
{
    static class Log
    {
        public static void Message(string Text)
        {
            if (!String.IsNullOrEmpty(Text))
            {
                Trace.WriteLine(Text, "VSI Message");
            }
        }

        public static void Error(string Text)
        {
            if (!String.IsNullOrEmpty(Text))
            {
                Trace.WriteLine(Text, "VSI Error");
            }
        }

        public static void Warning(string Text)
        {
            if (!String.IsNullOrEmpty(Text))
            {
                Trace.WriteLine(Text, "VSI Warning");
            }
        }
    }
}
