/*
 * Downloads the rate-description XML over HTTP and replaces the entries of a view model it owns
 * with one entry per Description element. Read only starts the request, and the response is
 * handled later on a background callback. The outcome is reported by raising ReadCompleted or
 * ReadFailed on the UI dispatcher. Until a download succeeds, the list holds the built-in entries
 * from the view model's constructor.
 */
using System;
using System.Net;
using System.Windows;
using System.IO;
using System.Linq;
using System.Xml.Linq;
namespace Custom.RateDescription
{
    public class RateDescriptionSettingReader
    {
        /// <summary>
        /// Owned list that each successful read refills; it is also the sender passed to
        /// ReadCompleted handlers.
        /// </summary>
        RateDescriptionViewModel RateDescriptionList;
        public RateDescriptionSettingReader()
        {
            RateDescriptionList = new RateDescriptionViewModel();
        }
        public void Read()
        {
            var request = (HttpWebRequest)WebRequest.Create(RateDescriptionDefault.DefaultRateDescriptionURI);
            // Both headers ask caches along the way not to answer with a stored copy, so an
            // updated file is fetched.
            request.Headers["Pragma"] = "no-cache";
            request.Headers["Cache-Control"] = "no-cache";
            request.BeginGetResponse(new AsyncCallback(ReadCallback), request);
        }

        private void ReadCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                var request = (HttpWebRequest)asynchronousResult.AsyncState;
                var response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);
                // A status other than OK raises neither event, and the list keeps its earlier
                // entries.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // Cleared before parsing, so a failure part-way through leaves the list
                    // holding only the entries already added.
                    RateDescriptionList.RateDescription.Clear();
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        var xdoc = new XDocument();
                        xdoc = XDocument.Load(reader);
                        // Element returns null if the root is not named Descriptions, which throws
                        // here and ends in ReadFailed.
                        var query = from b in xdoc.Element("Descriptions").Descendants("Description") select b;
                        foreach (var item in query)
                        {
                            // A missing attribute makes Value throw on null, which is caught below
                            // and reported as ReadFailed.
                            string tempTitle = item.Attribute("Title").Value;
                            string tempContent = item.Attribute("Content").Value;
                            string tempUICultureType = item.Attribute("UICultureType").Value;
                            var rateDescription = new RateDescriptionModel();
                            rateDescription.Title = tempTitle;
                            rateDescription.Content = tempContent;
                            rateDescription.UICultureType = tempUICultureType;
                            RateDescriptionList.RateDescription.Add(rateDescription);
                        }
                        // Events are raised on the UI thread so handlers may update controls
                        // directly.
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            OnReadCompleted();
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                var message = ex.Message;
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    OnReadFailed();
                });
            }
        }
        public event EventHandler ReadCompleted;
        void OnReadCompleted()
        {
            if (ReadCompleted != null) ReadCompleted(RateDescriptionList, EventArgs.Empty);
        }
        public event EventHandler ReadFailed;

        private void OnReadFailed()
        {
            if (ReadFailed != null) ReadFailed(this, EventArgs.Empty);
        }
    }
}
