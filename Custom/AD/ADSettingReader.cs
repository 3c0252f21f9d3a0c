/*
 * Downloads the ad settings XML asynchronously and rebuilds a list of ADModel entries from it,
 * then reports the outcome through events raised on the UI dispatcher. Read starts the request,
 * and ReadCallback runs later on a background thread. ReadCallback refills the shared ADViewModel
 * list from AdSetting elements whose Status is 1. On success ReadCompleted fires with that list as
 * its sender, and any exception raises ReadFailed with the reader as its sender. The list starts
 * with ADViewModel's built-in entries and is cleared only after the XML has loaded.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Net.NetworkInformation;

namespace Custom.AD
{
    public class ADSettingReader
    {
        /// <summary>
        /// Shared result list, and also the sender passed to ReadCompleted.
        /// </summary>
        ADViewModel ADList;

        public ADSettingReader()
        {
            ADList = new ADViewModel();
        }

        public void Read() 
        {
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(ADDefault.DefaultHouseAdURI);
            // Both no-cache headers ask caches not to serve a stale copy, so edited settings reach
            // the device.
            request.Headers["Pragma"] = "no-cache";
            request.Headers["Cache-Control"] = "no-cache";
            // Returns at once, and ReadCallback handles the response on a background thread.
            request.BeginGetResponse(new AsyncCallback(ReadCallback), request);
        }

        private void ReadCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;
                // EndGetResponse throws WebException on failure, which sends control to the outer
                // catch.
                HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);
                // A non-OK status that does not throw raises neither event.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    using (var responseReader = new StreamReader(response.GetResponseStream()))
                    {
                        XDocument xdoc = new XDocument();
                        xdoc = XDocument.Load(responseReader);
                        // A failure inside Load leaves the defaults in place, but a missing
                        // AdSettings root still throws after this clear, which leaves an empty
                        // list and raises ReadFailed.
                        ADList.AD.Clear();
                        
                        var adList = from a in xdoc.Element("AdSettings").Descendants("AdSetting") select a;
                        foreach (var xList in adList)
                        {
                            // A missing Status attribute throws here, outside the inner try, so
                            // the whole read ends with ReadFailed.
                            if (xList.Attribute("Status").Value == "1")
                            {
                                try
                                {
                                    // The parse ignores case, so "admob" maps to ADType.AdMob. An
                                    // unknown name or a missing attribute throws, and the inner
                                    // catch skips only that entry.
                                    ADType AdType = (ADType)Enum.Parse(typeof(ADType), xList.Attribute("AdType").Value, true);
                                    string AppID = xList.Attribute("AppID").Value;
                                    string SecondaryID = xList.Attribute("SecondaryID").Value;

                                    ADModel ad = new ADModel() { AdType = AdType, AppID = AppID, SecondaryID = SecondaryID };
                                    ADList.AD.Add(ad);
                                }
                                catch
                                { 
                                }
                            }
                        }

                        // Marshalled to the UI thread so handlers can update controls directly.
                        Deployment.Current.Dispatcher.BeginInvoke(() => { OnReadCompleted(); });
                    }
                }
            } 
            catch(Exception ex)
            {
                string errorMessage = ex.Message;
                Deployment.Current.Dispatcher.BeginInvoke(() => { OnReadFailed(); });
            }
        }
        #region Public Event

        #region ReadAllCompletedEvent
        public event EventHandler ReadCompleted;

        private void OnReadCompleted()
        {
            if (ReadCompleted != null)
            {
                // The sender is the ADViewModel, not the reader, so handlers cast it to read the
                // new list.
                ReadCompleted(ADList, EventArgs.Empty);
            }
        }

        
        #endregion

        #region ReadFailedEvent
        public event EventHandler ReadFailed;

        private void OnReadFailed()
        {
            if(ReadFailed != null)
            {
                ReadFailed(this, EventArgs.Empty);
            }
        }
        #endregion

        #endregion
    }
}
