using System;
using System.Collections.Generic;
using EnvDTE;
using System.Diagnostics;

namespace BrineRel
{
    /// <summary>
    /// A status cache is used for caching command status information, to avoid having Visual
    /// Studio eat up processor time querying these status's over and over again.
    /// </summary>
    class CommandStatusCache
    {
        /// <summary>
        /// A status older than 200 ms counts as stale, so a command's status is queried again at
        /// most about five times a second.
        /// </summary>
        const long VALID_TIME_PERIOD = 200; // If we access cache within 200ms, data still valid
        
        internal class CacheEntry
        {
            public CacheEntry(long time, vsCommandStatus status)
            {
                TimeMs = time;
                Status = status;
            }

            public long TimeMs { get; set; }
            public vsCommandStatus Status { get; set; }
        }

        /// <summary>
        /// Entry times are milliseconds read from this one stopwatch, which is started in the
        /// constructor and never reset, so they stay comparable for the life of the cache.
        /// </summary>
        Stopwatch _sw = new Stopwatch();
        Dictionary<string, CacheEntry> _cache = new Dictionary<string, CacheEntry>();

        public CommandStatusCache()
        {
            _sw.Start();
        }

        /// <summary>
        /// Attempts to fetch the last known status of the specified command from the cache.
        /// if this function returns true, Status will contain a valid value.
        /// </summary>
        /// <param name="Command">The canonical name of command to find a cached status for.</param>
        /// <param name="Status">A reference to a vsCommandStatus variable to receive the command status, if successful</param>
        /// <returns>true if a cache hit occurred.</returns>
        public bool TryGetCachedStatus(string Command, ref vsCommandStatus Status)
        {
            // Any exception, such as a null command name, is reported as a cache miss instead of
            // escaping to the caller.
            bool result = false;
            try
            {
                CacheEntry value;
                // If an entry in the cache exists...
                if (_cache.TryGetValue(Command, out value))
                {
                    // ...and it's value is still fresh...
                    if (_sw.ElapsedMilliseconds < value.TimeMs + VALID_TIME_PERIOD)
                    {
                        // ...Return that the value came from the cache
                        Status = value.Status;
                        // Status is left untouched on a miss, so callers must treat it as valid
                        // only when true is returned.
                        result =  true;
                    }
                    else 
                    {
                        // ...otherwise, delete the now stale cache entry
                        _cache.Remove(Command);
                    }
                }

            } catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Add the specified command status to the status cache.
        /// </summary>
        /// <param name="Command">The canonical name of command to find a cached status for.</param>
        /// <param name="Status">A reference to a vsCommandStatus variable containing the command status</param>
        public void CommandStatus(string Command, vsCommandStatus Status)
        {
            try
            {
                // Storing a command again replaces its old entry and restarts its 200 ms window;
                // failures are dropped silently.
                _cache[Command] = new CacheEntry(_sw.ElapsedMilliseconds, Status);
            }
            catch (Exception)
            {}
        }
    }
}
