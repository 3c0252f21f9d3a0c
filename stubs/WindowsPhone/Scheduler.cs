// Stand-in of the phone's background agents (Microsoft.Phone.Scheduler) and music player
// (Microsoft.Xna.Framework.Media): the host reports what is scheduled, played and stopped.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledAction
    {
        public string Name { get; private set; }
        public string Description { get; set; }
        public bool IsScheduled { get; internal set; }
        public DateTime ExpirationTime { get; set; }

        protected ScheduledAction(string name)
        {
            Name = name;
        }
    }

    public sealed class PeriodicTask : ScheduledAction
    {
        public PeriodicTask(string name) : base(name) { }
    }

    public static class ScheduledActionService
    {
        private static readonly Dictionary<string, ScheduledAction> actions = new Dictionary<string, ScheduledAction>();

        internal static void Reset()
        {
            actions.Clear();
        }

        public static ScheduledAction Find(string name)
        {
            ScheduledAction action;
            return actions.TryGetValue(name, out action) ? action : null;
        }

        public static void Add(ScheduledAction action)
        {
            if (actions.ContainsKey(action.Name)) throw new InvalidOperationException("A scheduled action named " + action.Name + " exists.");
            action.IsScheduled = true;
            actions[action.Name] = action;
            PhoneHost.Phone.Report("scheduler", "added " + action.Name);
        }

        public static void Remove(string name)
        {
            if (!actions.Remove(name)) throw new InvalidOperationException("No scheduled action named " + name + ".");
            PhoneHost.Phone.Report("scheduler", "removed " + name);
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState { Stopped, Playing, Paused }

    public sealed class Song
    {
        public string Name { get; private set; }

        public static Song FromUri(string name, Uri uri)
        {
            return new Song { Name = name };
        }
    }

    public static class MediaPlayer
    {
        internal static MediaState state = MediaState.Stopped;

        public static MediaState State { get { return state; } }

        public static void Play(Song song)
        {
            state = MediaState.Playing;
            PhoneHost.Phone.Report("music", "playing " + song.Name);
        }

        public static void Stop()
        {
            state = MediaState.Stopped;
            PhoneHost.Phone.Report("music", "stopped");
        }
    }
}
