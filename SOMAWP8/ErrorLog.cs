/*
 * Reports an error by opening a prefilled email compose screen, but only when the SomaAd has Debug
 * set; otherwise PutError does nothing.
 */
using System;
using System.Text;
using Microsoft.Phone.Tasks;

namespace SOMAWP8
{

	class ErrorLog
	{
		public static bool Initialize()
		{
			return true;
		}

		public static void PutError(string Error, string Reason, string Response, string sXML, SomaAd somaAd)
		{
			// The empty catch below swallows any exception, including a null somaAd or a failing
			// Show, so reporting never throws to the caller.
			try
			{
				if(somaAd.Debug)
				{
					DateTime t_now = DateTime.Now;
					// The ffffff pattern gives six fractional-second digits, so 2.5 seconds past
					// the minute prints as 02.500000.
					string my_time = t_now.ToString("yyyy-MM-dd HH:mm:ss.ffffff");

					EmailComposeTask email = new EmailComposeTask();
					email.To = "errors@reports.example";

					email.Subject = "SOMA Error Report";

					StringBuilder sb = new StringBuilder();
					sb.Append(" ");
					sb.Append("SOMA Error " + my_time + " - " + Globals.MyFullName + "\r\n\r\n");
					sb.Append("Pub:" + somaAd.Pub + "\r\n");
					sb.Append("Adspace:" + somaAd.Adspace + "\r\n\r\n");
					sb.Append("Error: " + Error + "\r\n\r\n");
					sb.Append("Reason: " + Reason + "\r\n\r\n");
					sb.Append("Response: " + Response + "\r\n\r\n");
					sb.Append(sXML);
					sb.Append(" ");

					email.Body = sb.ToString();
					email.Show();
				}
			}
			catch
			{
			}
		}

		private static void Close()
		{
		}


	}
}
