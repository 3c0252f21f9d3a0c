/*
 * Sends a byte array as the body of a JSON POST request asynchronously and reports the result
 * through a callback supplied by the caller. Upload stores the bytes and the handler in instance
 * fields, then starts getting the request stream. HttpReqstCallback writes the bytes and starts
 * getting the response. HttpRspnsCallback logs the status, passes the response or null to the
 * handler, and then closes the response.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.IO;

namespace Analytics
{
    internal class PostUploader
    {
        /// <summary>
        /// Kept in fields because the asynchronous callbacks receive only the request object as
        /// their state.
        /// </summary>
        private byte[] requestBytes;
		public delegate void ResponseCallback(HttpWebResponse response);
        private ResponseCallback responseHandler;

        public void Upload(Uri uri, byte[] bytes, ResponseCallback handler)
        {
            Logger.Log("Uploading: " + uri.AbsoluteUri + "with bytes: " + bytes.Length);

            this.requestBytes = bytes;
            this.responseHandler = handler;
            var request = WebRequest.Create(uri) as HttpWebRequest;
            request.Method = "POST";
            request.ContentType = "application/json";
            // The request itself is passed as the async state so that each callback can end the
            // matching operation on it.
            request.BeginGetRequestStream(new AsyncCallback(HttpReqstCallback), request);
        }

		private void HttpReqstCallback(IAsyncResult ar){
			
            try
            {
	            Logger.Log("HttpReqstCallback");
	            HttpWebRequest request = (HttpWebRequest)ar.AsyncState;
	            Stream stream = request.EndGetRequestStream(ar);
	            // Disposing the writer closes the request stream, which completes the body before
	            // the response is requested.
	            using (BinaryWriter writer = new BinaryWriter(stream))
	            {
	                writer.Write(this.requestBytes);
	            }
	            Logger.Log("BeginGetResponse");
	            request.BeginGetResponse(new AsyncCallback(HttpRspnsCallback), request);
            }
            catch (Exception e)
            {
	            Logger.Log(Logger.LogLevel.Error, "HttpReqstCallback exception: " + e.StackTrace);
	            // When this step fails, the response step is never started, so the handler is told
	            // here with null.
	            this.responseHandler(null);
            }
			
		}

        private void HttpRspnsCallback(IAsyncResult ar)
        {
            Logger.Log("HttpRspnsCallback");
            HttpWebRequest request = ar.AsyncState as HttpWebRequest;
            HttpWebResponse response = null;

            try
            {
                // A status outside the success range makes EndGetResponse throw a WebException, so
                // response stays null and the handler receives null.
                response = (HttpWebResponse)request.EndGetResponse(ar);
                if (response != null && response.StatusCode == HttpStatusCode.OK)
                {
                    Logger.Log("Upload successful");
				}
                else
                {
                    Logger.Log("Upload failure: " +
                            (response != null ? response.StatusCode.ToString() : "") + " " +
                            ((response != null) ? response.ToString() : ""));
                }
            }
            catch (WebException e)
            {
                Logger.Log("HttpRspnsCallback exception: " + e.StackTrace);
            }
            catch (Exception e)
            {
                Logger.Log("HttpRspnsCallback exception: " + e.StackTrace);
            }
            Logger.Log("Calling response handler");

            // The response is closed as soon as the handler returns, so the handler must read what
            // it needs before returning.
            this.responseHandler(response);
            if (response != null)
            {
                response.Close();
            }
        }

    }
}
