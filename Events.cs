/*
 * Holds static, app-wide events that let unrelated pages notify each other without holding
 * references to one another. Each event has a matching On method that raises it with a null sender
 * and EventArgs.Empty, so handlers get no data beyond the fact that it happened. Because the
 * events are static, a subscriber stays reachable until it removes its handler.
 */
using System;

namespace WP8_Battery
{
    public class Events
    {
        #region ADsCloseed event
        public static event EventHandler ADsCloseed;
        public static void OnADsCloseed()
        {
            // Raising an event with no subscribers would throw NullReferenceException, so each
            // raiser first checks for null.
            if (ADsCloseed != null)
                ADsCloseed(null, EventArgs.Empty);
        }
        #endregion
        #region UpdateSettingsReadCompleted event
        public static event EventHandler UpdateSettingsReadCompleted;
        public static void OnUpdateSettingsReadCompleted()
        {
            if (UpdateSettingsReadCompleted != null)
                UpdateSettingsReadCompleted(null, EventArgs.Empty);
        }
        #endregion
        #region NewProfitSharingMemberCreateSuccessed event
        /// <summary>
        /// The success and failure events for creating and for finding a profit-sharing member come
        /// in pairs, and the raising code picks which one to fire.
        /// </summary>
        public static event EventHandler NewProfitSharingMemberCreateSuccessed;
        public static void OnNewProfitSharingMemberCreateSuccessed()
        {
            if (NewProfitSharingMemberCreateSuccessed != null)
                NewProfitSharingMemberCreateSuccessed(null, EventArgs.Empty);
        }
        #endregion
        #region NewProfitSharingMemberCreateFailed event
        public static event EventHandler NewProfitSharingMemberCreateFailed;
        public static void OnNewProfitSharingMemberCreateFailed()
        {
            if (NewProfitSharingMemberCreateFailed != null)
                NewProfitSharingMemberCreateFailed(null, EventArgs.Empty);
        }
        #endregion
        #region FindProfitSharingMemberSuccessed event
        public static event EventHandler FindProfitSharingMemberSuccessed;
        public static void OnFindProfitSharingMemberSuccessed()
        {
            if (FindProfitSharingMemberSuccessed != null)
                FindProfitSharingMemberSuccessed(null, EventArgs.Empty);
        }
        #endregion
        #region FindProfitSharingMemberFailed event
        public static event EventHandler FindProfitSharingMemberFailed;
        public static void OnFindProfitSharingMemberFailed()
        {
            if (FindProfitSharingMemberFailed != null)
                FindProfitSharingMemberFailed(null, EventArgs.Empty);
        }
        #endregion
        #region Loading event
        /// <summary>
        /// Like the other events here, it carries no payload, so listeners must read any state they
        /// need from elsewhere.
        /// </summary>
        public static event EventHandler Loading;
        public static void OnLoading()
        {
            if (Loading != null)
                Loading(null, EventArgs.Empty);
        }
        #endregion
    }
}
