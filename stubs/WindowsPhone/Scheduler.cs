// Stand-in of the phone's background agents (Microsoft.Phone.Scheduler) and music player
// (Microsoft.Xna.Framework.Media): the host reports what is scheduled, played and stopped. As on the phone,
// a scheduled periodic task runs the app's agent every 30 minutes of the phone's clock.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledAction
    {
        public string Name { get; private set; }
        public string Description { get; set; }
        public bool IsScheduled { get; internal set; }
        /// <summary>
        /// ExpirationTime is stored and never read here, so a task keeps running until it is
        /// removed, while the phone stops running it once it expires.
        /// </summary>
        public DateTime ExpirationTime { get; set; }

        protected ScheduledAction(string name)
        {
            Name = name;
        }
    }

    public abstract class ScheduledTask : ScheduledAction
    {
        protected ScheduledTask(string name) : base(name) { }
    }

    public sealed class PeriodicTask : ScheduledTask
    {
        public PeriodicTask(string name) : base(name) { }
    }

    public abstract class BackgroundAgent
    {
        protected void NotifyComplete()
        {
            PhoneHost.Phone.Report("scheduler", "agent completed");
        }
    }

    public abstract class ScheduledTaskAgent : BackgroundAgent
    {
        protected abstract void OnInvoke(ScheduledTask task);

        /// <summary>Host: runs the app's agent (the app's one ScheduledTaskAgent, as its manifest would name it) for the task.</summary>
        internal static void Run(ScheduledTask task)
        {
            // The agent runs in the app's own process, without the memory or time limits the phone
            // puts on its separate agent process.
            Type type = System.Windows.Application.Current.GetType().Assembly.GetTypes().FirstOrDefault(t => t.IsSubclassOf(typeof(ScheduledTaskAgent)) && !t.IsAbstract);
            if (type == null) return;
            PhoneHost.Phone.Report("scheduler", "running " + task.Name);
            ((ScheduledTaskAgent)Activator.CreateInstance(type)).OnInvoke(task);
        }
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
            if (action is PeriodicTask) RunEvery30Minutes((PeriodicTask)action);
        }

        private static void RunEvery30Minutes(PeriodicTask task)
        {
            PhoneHost.Phone.Dispatcher.Post(() =>
            {
                if (Find(task.Name) != task) return;
                RunEvery30Minutes(task);
                ScheduledTaskAgent.Run(task);
            }, TimeSpan.FromMinutes(30));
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

        /// <summary>
        /// The uri is ignored and Play makes no sound; only State and the host's report change.
        /// </summary>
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
