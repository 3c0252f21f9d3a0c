/*
 * Downloads the free-app settings XML from the fixed address, turns each FreeAppSetting element
 * into a FreeAppModel, and replaces the contents of a FreeAppViewModel list held by the reader.
 * Read starts an asynchronous request, and ReadCallback runs when the response arrives. The result
 * is reported through ReadCompleted or ReadFailed, and both are raised on the UI dispatcher. The
 * same list object is reused across reads and is handed to completion subscribers as the event
 * sender.
 */
namespace Custom.FreeApps
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Windows;
    using System.Xml.Linq;

    
    public class FreeAppSettingReader
    {
        /// <summary>
        /// Gets the list entry for the view model.
        /// </summary>
        private FreeAppViewModel FreeAppList;
        // Completed event
        public event EventHandler ReadCompleted;
        // Fail event
        public event EventHandler ReadFailed;
  
        public FreeAppSettingReader()
        {
           // The list starts with the view model's built-in entries, and a parsed response clears
           // and refills it.
           FreeAppList = new FreeAppViewModel();
        }
   
        
        /// <summary>
        /// Returns without waiting for the download. The request itself is passed as the async
        /// state so ReadCallback can complete it, and every call issues a new request against the
        /// shared list.
        /// </summary>
        public void Read()
        {
            // Construct the URI
            HttpWebRequest request = WebRequest.Create(FreeAppDefault.DefaultFreeAppURI) as HttpWebRequest;

            // Set up no cache
            request.Headers["Pragma"] = "no-cache";
            // Both no-cache headers ask for a fresh copy, so a changed settings file is picked up
            // on the next read instead of a cached one.
            request.Headers["Cache-Control"] = "no-cache";
            
            // Start downloading the XML settings
            request.BeginGetResponse(ReadCallback, request);
        }
        /// <summary>
        /// Runs when the response arrives, off the UI thread, which is why both outcomes are
        /// marshalled through the dispatcher before any event is raised.
        /// </summary>
        private void ReadCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                // Get response
                HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;
                // EndGetResponse throws a WebException for transport errors and error status
                // codes, so those cases go to the catch and raise ReadFailed.
                HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        XDocument xml = new XDocument();
                        // Malformed XML makes Load throw, which also ends in ReadFailed.
                        xml = XDocument.Load(reader);

                        // Read all entry and add to the freeapp's list
                        FreeAppList.FreeApp.Clear();
                        // Descendants matches FreeAppSetting elements at any depth under the
                        // FreeAppsSettings root. If the root has another name, Element returns
                        // null and the query throws.
                        var entries = from freeapp in xml.Element("FreeAppsSettings").Descendants("FreeAppSetting") select freeapp;
                        foreach (var entry in entries)
                        {
                            // Read the data in the entry
                            string appname = entry.Attribute("AppName").Value;
                            // Every attribute is required: a missing one makes Attribute return
                            // null and .Value throw. Because Clear has already run, the list then
                            // holds only the entries added before the bad one.
                            string appimageurl = entry.Attribute("AppImageUri").Value;
                            string appid = entry.Attribute("AppID").Value;
                            string appdescription = entry.Attribute("AppDescription").Value;
                            var ishot = false;

                            // Only the exact text "1" marks an app as hot. Values such as "true"
                            // or "yes" leave it false.
                            if(entry.Attribute("IsHot").Value =="1" )
                            {
                                ishot = true;
                            }
                            
                            // Fill the info of the entry to entity
                            FreeAppModel freeApp = new FreeAppModel
                            {
                                AppName = appname,
                                AppID = appid,
                                AppDescription = appdescription,
                                AppImageUri = appimageurl,
                                IsHot = ishot
                            };
                            
                            // Add the freeapp to the freeapp's list
                            FreeAppList.FreeApp.Add(freeApp);
                        }

                        // Ready to return to caller
                        Deployment.Current.Dispatcher.BeginInvoke(() => OnReadCompleted());
                    }
                }
            }
            catch (Exception e)
            {
                string message = e.Message;
                // Network, status and XML-shape errors are all reported the same way, and no
                // detail reaches subscribers.
                Deployment.Current.Dispatcher.BeginInvoke(() => OnReadFailed());
            }
        }
        private void OnReadCompleted()
        {
            // The null check skips raising the event when nobody has subscribed.
            if (ReadCompleted != null)
            {
                // The list, not the reader, is the sender, so subscribers cast it to
                // FreeAppViewModel to reach the entries.
                ReadCompleted(FreeAppList, EventArgs.Empty);
            }
        }
        private void OnReadFailed()
        {
            if (ReadFailed != null)
            {
                // On failure the reader itself is the sender.
                ReadFailed(this, EventArgs.Empty);
            }
        }
    }
}
