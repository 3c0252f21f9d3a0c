/*
 * Fetches an XML update-settings document asynchronously and reads a version attribute from it.
 * Read starts the request, and ReadCallback parses the response on a background thread. The
 * callback then marshals either ReadCompleted, with the version string as sender, or ReadFailed
 * onto the UI dispatcher.
 */
using System;
using System.Net;
using System.IO;
using System.Xml.Linq;
using System.Windows;
using System.Linq;
using BatteryConfig;
using System.Windows.Controls;

namespace BatteryUtility
{
	public class UpdateSettingReader
	{
		private string VersionNumber;
		private XDocument xDocument;
		public UpdateSettingReader()
		{
			VersionNumber = "";
		}
		
		public void Read()
		{
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(UpdateDefault.DefaultUpdateSettingsURI);
			// Both no-cache headers keep an intermediate cache from serving a stale settings file.
			req.Headers["Pragma"] = "no-cache";
			req.Headers["Cache-Control"] = "no-cache";
		 	req.BeginGetResponse(new AsyncCallback(ReadCallback), req);
		}
		
		private void ReadCallback(IAsyncResult asynchronousResult)
		{
			try {
				HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;
				HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);
				if (response.StatusCode == HttpStatusCode.OK) {
					using (StreamReader sr = new StreamReader(response.GetResponseStream())) {
						xDocument = new XDocument();
						xDocument = XDocument.Load(sr);
						var q = from c in xDocument.Element("UpdateSettings").Descendants("UpdateSetting") select c;
						// When there are several UpdateSetting elements, only the last one's
						// Version survives; when there are none, VersionNumber stays empty.
						foreach (XElement item in q)
						{
							VersionNumber = item.Attribute("Version").Value;
						}
						Deployment.Current.Dispatcher.BeginInvoke(() => OnReadCompleted());
					}
				}
			} catch (Exception e)
			{
				var err = e.Message;
				Deployment.Current.Dispatcher.BeginInvoke(() => OnReadFailed());
			}
		}
		public event EventHandler ReadCompleted;
		private void OnReadCompleted()
		{
			if (ReadCompleted != null)
			{
				ReadCompleted(VersionNumber, EventArgs.Empty);
			}
		}
		
		public event EventHandler ReadFailed;
		private void OnReadFailed()
		{
			if (ReadFailed != null)
			{
				ReadFailed(this, EventArgs.Empty);
			}
		}
		
		
	}
}
