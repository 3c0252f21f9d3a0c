using Microsoft.Phone.Scheduler;

namespace WP8_Battery
{
    /// <summary>
    /// The agent the phone runs for MainPage's Battery_Periodic_Task: "Update Battery status on tile by Battery+".
    /// </summary>
    public class ScheduledAgent : ScheduledTaskAgent
    {
        /// <summary>
        /// NotifyComplete must follow the tile update so the OS knows the agent has finished this
        /// run.
        /// </summary>
        protected override void OnInvoke(ScheduledTask task)
        {
            MainPage.UpdateTile();
            NotifyComplete();
        }
    }
}
