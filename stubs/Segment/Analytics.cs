// Stand-in for the Segment analytics client (an outside analytics service, not served here).
// A plain replacement with the calls MITEMEX makes: it keeps events in the process and never
// sends anything anywhere.
using System;
using System.Collections.Generic;
using Segment.Model;

namespace Segment
{
    /// <summary>Entry point of the analytics client.</summary>
    public static class Analytics
    {
        /// <summary>The client made by <see cref="Initialize"/>.</summary>
        public static Client Client { get; private set; }

        public static void Initialize(string writeKey)
        {
            Client = new Client(writeKey);
        }

        public static void Dispose()
        {
            Client?.Dispose();
            Client = null;
        }
    }

    /// <summary>Queues calls in memory; Flush and Dispose drop them, as there is no service.</summary>
    public class Client : IDisposable
    {
        private readonly List<string> pending = new List<string>();

        public Client(string writeKey)
        {
            WriteKey = writeKey;
        }

        public string WriteKey { get; }

        public void Track(string userId, string eventName, Properties properties)
        {
            lock (pending) pending.Add("track:" + userId + ":" + eventName);
        }

        public void Identify(string userId, Traits traits, Options options)
        {
            lock (pending) pending.Add("identify:" + userId);
        }

        public void Flush()
        {
            lock (pending) pending.Clear();
        }

        public void Dispose()
        {
            Flush();
        }
    }
}

namespace Segment.Model
{
    /// <summary>Properties of a tracked event.</summary>
    public class Properties : Dictionary<string, object> { }

    /// <summary>Traits of an identified user.</summary>
    public class Traits : Dictionary<string, object> { }

    /// <summary>Context of a call.</summary>
    public class Context : Dictionary<string, object> { }

    /// <summary>Options of a call.</summary>
    public class Options
    {
        public Context Context { get; private set; }

        public Options SetContext(Context context)
        {
            Context = context;
            return this;
        }
    }
}
