/*
 * Writes messages, errors and warnings to the console, each with its own prefix; null or empty
 * text writes nothing at all rather than a bare prefix.
 */
using System;

namespace BrineRel
{
    static class Log 
    {
        public static void Message(string Text) 
        {
            if (! string.IsNullOrEmpty(Text))
            {
                Console.WriteLine("VSI: " + Text);
            }
        }

        public static void Error(string Text)
        {
            if (!string.IsNullOrEmpty(Text))
            {
                Console.WriteLine("VSI Error: " + Text);
            }
        }

        public static void Warning(string Text)
        {
            if (!string.IsNullOrEmpty(Text))
            {
                Console.WriteLine("VSI Warning: " + Text);
            }
        }
    }
}
