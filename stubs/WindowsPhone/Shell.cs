// Stand-in of Microsoft.Phone.Shell.PhoneApplicationService: the app's life-cycle events, raised when the
// host says so (start, switch away, come back, close).
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs { }

    public class ActivatedEventArgs : EventArgs
    {
        public bool IsApplicationInstancePreserved { get; internal set; }
    }

    public class DeactivatedEventArgs : EventArgs { }

    public class ClosingEventArgs : EventArgs { }

    public enum IdleDetectionMode { Enabled, Disabled }

    public class PhoneApplicationService
    {
        public static PhoneApplicationService Current { get; private set; }

        public IDictionary<string, object> State { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public IdleDetectionMode ApplicationIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        public PhoneApplicationService()
        {
            Current = this;
            State = new Dictionary<string, object>();
        }

        internal void RaiseLaunching() { if (Launching != null) Launching(this, new LaunchingEventArgs()); }
        /// <summary>
        /// Activated always reports the instance as preserved in this stub; on the phone it is
        /// false when the app comes back from being tombstoned and must rebuild its state from
        /// State.
        /// </summary>
        internal void RaiseActivated() { if (Activated != null) Activated(this, new ActivatedEventArgs { IsApplicationInstancePreserved = true }); }
        internal void RaiseDeactivated() { if (Deactivated != null) Deactivated(this, new DeactivatedEventArgs()); }
        internal void RaiseClosing() { if (Closing != null) Closing(this, new ClosingEventArgs()); }
    }
}
