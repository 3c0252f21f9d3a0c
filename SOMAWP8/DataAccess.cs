/*
 * Fetches ad files and beacon URLs over HTTP asynchronously and writes results and errors into the
 * SomaAd passed in. GetFile and GetBeacon build a request, pair it with the SomaAd in a
 * RequestState, and start BeginGetResponse. The matching callback unpacks that state when the
 * response arrives. Failures become text in errorMessage1 to errorMessage3 rather than exceptions.
 * Only the file path raises NewFileAvailable, and it closes the response stream as soon as the
 * handlers return.
 */
using System;
using System.IO;
using System.Net;
using System.Xml.Serialization;

namespace SOMAWP8
{
    class DataAccess
    {
		/// <summary>
		/// Carries the request and its target SomaAd through BeginGetResponse as the AsyncState, so
		/// the callback knows where to write; one is made per request.
		/// </summary>
		public class RequestState
		{        
			public HttpWebRequest httpRequest;
			public Stream responseStream;
			public SomaAd somaAd;

			public RequestState()
			{        
				httpRequest = null;
				responseStream = null;
				somaAd = null;
			}
		}

		// Define a delegate and an event for reporting
		public delegate void OnFileAvailable();
		/// <summary>
		/// Raised by ResponseReceived whether the fetch succeeded or failed; handlers tell the
		/// cases apart by the SomaAd error fields.
		/// </summary>
		public event OnFileAvailable NewFileAvailable;

		public DataAccess()
		{
		}

		public void GetFile(string fileUrl, SomaAd somaAd)
		{
			// Clearing all three first stops an error from an earlier call being read as this
			// call's result.
			somaAd.errorMessage1 = "";
			somaAd.errorMessage2 = "";
			somaAd.errorMessage3 = "";

			HttpWebRequest httpRequest = null;
			HttpWebResponse httpResponse = null;

			// A null or empty URL sends nothing and raises no NewFileAvailable, so callers must
			// check errorMessage1 themselves.
			if (fileUrl == null || fileUrl == "")
			{
				somaAd.errorMessage1 = "No fileUrl specified";
				return;
			}

			try
			{
				httpRequest = (HttpWebRequest)HttpWebRequest.Create(fileUrl);
				httpRequest.UseDefaultCredentials = true;
				httpRequest.Method = "Get";
				httpRequest.UserAgent = Globals.userAgent;
				httpRequest.AllowReadStreamBuffering = true;

				RequestState rs = new RequestState();
				rs.httpRequest = httpRequest;
				rs.somaAd = somaAd;

				httpRequest.BeginGetResponse(new AsyncCallback(ResponseReceived), rs);
			}
			catch (WebException e)
			{
				// These catches only see failures while creating or starting the request; the
				// callback then never runs, so no event is raised and the SomaAd fields are the
				// only report.
				somaAd.errorMessage2 = "Get File Failed";
				if (e.Status.ToString() == "Timeout" || e.Response == null)
				{
					somaAd.errorMessage1 = e.Message.ToString();
					somaAd.errorMessage3 = e.Status.ToString();
				}
				else
				{
					HttpWebResponse response = (HttpWebResponse)e.Response;
					somaAd.errorMessage3 = response.StatusDescription.ToString();
					somaAd.errorMessage1 = response.StatusCode.ToString();
				}
			}
			catch (IOException e)
			{
				somaAd.errorMessage1 = e.Message;
			}
			catch (SystemException e)
			{
				somaAd.errorMessage1 = e.Message;
			}
			catch (Exception e)
			{
				somaAd.errorMessage1 = e.Message;
			}
			finally
			{
				if (httpResponse != null) httpResponse.Close();
			}
		}

		/// <summary>
		/// Completes a GetFile request on whatever thread finishes the async operation, which need
		/// not be the UI thread, and hands the body over as returnStream.
		/// </summary>
		protected void ResponseReceived(IAsyncResult ar)
		{
			RequestState rs = null;
			SomaAd somaAd = null;
			HttpWebResponse httpResponse = null;
			HttpWebRequest httpRequest = null;
			Stream responseStream = null;
			try
			{
				rs = (RequestState)ar.AsyncState;
				somaAd = rs.somaAd;
				httpRequest = rs.httpRequest;
				httpResponse = (HttpWebResponse)httpRequest.EndGetResponse(ar);
				if (httpResponse == null)
				{
					somaAd.errorMessage2 = "httpResponse Failed";
					somaAd.errorMessage1 = "httpResponse null";
				}

				HttpStatusCode httpResponseStatus = httpResponse.StatusCode;

				// A non-OK status is recorded but the content type and stream are still set, so
				// subscribers must check errorMessage2 before trusting returnStream.
				if (httpResponseStatus != HttpStatusCode.OK)
				{
					somaAd.errorMessage2 = "httpResponse Failed";
					somaAd.errorMessage1 = httpResponseStatus.ToString();
				}

				somaAd.returnContentType = httpResponse.ContentType;
                Uri returnUri = httpResponse.ResponseUri;

				responseStream = httpResponse.GetResponseStream();
				somaAd.returnStream = responseStream;
			}
			catch (WebException e)
			{
				somaAd.errorMessage2 = "Get File Failed";
				// Timeouts and failures with no response keep the exception text and status name;
				// otherwise the HTTP status is used, so a 404 gives errorMessage1 "NotFound" and
				// errorMessage3 the server's description.
				if (e.Status.ToString() == "Timeout" || e.Response == null)
				{
					somaAd.errorMessage1 = e.Message.ToString();
					somaAd.errorMessage3 = e.Status.ToString();
				}
				else
				{
					HttpWebResponse response = (HttpWebResponse)e.Response;
					somaAd.errorMessage3 = response.StatusDescription.ToString();
					somaAd.errorMessage1 = response.StatusCode.ToString();
					response.Close();
				}
			}
			catch (IOException e)
			{
				somaAd.errorMessage1 = "IO Exception during communications";
				somaAd.errorMessage3 = e.Message;
			}
			catch (SystemException e)
			{
				somaAd.errorMessage1 = "System Exception during communications";
				somaAd.errorMessage3 = e.Message;
			}
			catch (Exception e)
			{
				somaAd.errorMessage1 = "Exception during communications";
				somaAd.errorMessage3 = e.Message;
			}

			// Copying the delegate first means a handler removed on another thread between the
			// null test and the call cannot cause a null invoke.
			OnFileAvailable handler = NewFileAvailable;
			if (handler != null)
			{
				handler();
			}

			// Closing happens only after the handlers return, so returnStream is readable only
			// inside NewFileAvailable handlers; reading it later finds a closed stream.
			if (httpResponse != null)
			{
				httpResponse.Close();
				httpResponse.Dispose();
			}
			if (responseStream != null)
			{
                responseStream.Close();
                responseStream.Dispose();
            }
		}


		/// <summary>
		/// Hits a tracking URL and ignores the body; unlike GetFile it raises no event, so errors
		/// are recorded in the SomaAd but nothing signals them.
		/// </summary>
		public void GetBeacon(string beaconUrl, SomaAd somaAd)
        {
			somaAd.errorMessage1 = "";
			somaAd.errorMessage2 = "";
			somaAd.errorMessage3 = "";

			HttpWebRequest httpRequest = null;
			HttpWebResponse httpResponse = null;

			if (beaconUrl == null || beaconUrl == "")
			{
				somaAd.errorMessage1 = "No fileUrl specified";
				return;
			}

			try
			{
				httpRequest = (HttpWebRequest)HttpWebRequest.Create(beaconUrl);
				httpRequest.UseDefaultCredentials = true;
				httpRequest.Method = "Get";
				httpRequest.UserAgent = Globals.userAgent;

				RequestState rs = new RequestState();
				rs.httpRequest = httpRequest;
				rs.somaAd = somaAd;

				httpRequest.BeginGetResponse(new AsyncCallback(BeaconResponseReceived), rs);

			}
			catch (WebException e)
			{
				somaAd.errorMessage2 = "Get File Failed";
				if (e.Status.ToString() == "Timeout" || e.Response == null)
				{
					somaAd.errorMessage1 = e.Message.ToString();
					somaAd.errorMessage3 = e.Status.ToString();
				}
				else
				{
					HttpWebResponse response = (HttpWebResponse)e.Response;
					somaAd.errorMessage3 = response.StatusDescription.ToString();
					somaAd.errorMessage1 = response.StatusCode.ToString();
				}
			}
			catch (Exception e)
			{
				somaAd.errorMessage1 = e.Message;
			}
			finally
			{
				if (httpResponse != null) httpResponse.Close();
			}
		}

		/// <summary>
		/// Ends the beacon request and closes the response unread; when a WebException carries an
		/// error response, that response is closed too.
		/// </summary>
		protected void BeaconResponseReceived(IAsyncResult ar)
		{
			RequestState rs = (RequestState)ar.AsyncState;
			SomaAd somaAd = rs.somaAd;
			HttpWebRequest httpRequest = null;
			HttpWebResponse httpResponse = null;

			try
			{
				httpRequest = rs.httpRequest;
				httpResponse = (HttpWebResponse)httpRequest.EndGetResponse(ar);
			}
			catch (WebException e)
			{
				somaAd.errorMessage2 = "Get File Failed";
				if (e.Status.ToString() == "Timeout" || e.Response == null)
				{
					somaAd.errorMessage1 = e.Message.ToString();
					somaAd.errorMessage3 = e.Status.ToString();
				}
				else
				{
					HttpWebResponse response = (HttpWebResponse)e.Response;
					somaAd.errorMessage3 = response.StatusDescription.ToString();
					somaAd.errorMessage1 = response.StatusCode.ToString();
					response.Close();
				}
			}
			catch (Exception e)
			{
				somaAd.errorMessage1 = e.Message;
			}

			if (httpResponse != null)
			{
				httpResponse.Close();
			}
		}
	}
}
