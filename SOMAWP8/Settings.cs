/*
 * Loads or creates two persisted identifiers in the application's isolated storage settings: an
 * ownId GUID string and a hex hash string. Each value is read if already stored, otherwise
 * generated and added. The store is then saved, so later runs reuse the same values. Failures go
 * to ErrorLog, which reports only in debug mode, and the object is left with whatever fields were
 * set.
 */
using System;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace SOMAWP8
{
	internal class Settings
	{

		/// <summary>
		/// Being static, it serializes constructors across instances and threads while they check
		/// and add keys to the shared store.
		/// </summary>
		static private Object SettingsLock = new Object();

		const String ownIDName = "ownID";
		public String ownId;

		const String phoneNumberHashName = "phoneNumberHash";
		public String phoneNumberHash;

		private byte[] DeviceUniqueId = new byte[20];

		private IsolatedStorageSettings mySettings;
 
		public Settings(SomaAd somaAd)
		{
			lock (SettingsLock)
			{
				try
				{
					mySettings = IsolatedStorageSettings.ApplicationSettings;

					// Get own ID (create one if not already present
					if (mySettings.TryGetValue<String>(ownIDName, out ownId))
					{
						ownId = (String)mySettings[ownIDName];
					}
					else
					{
						Guid myGUID;
						myGUID = Guid.NewGuid();
						ownId = myGUID.ToString();
						mySettings.Add(ownIDName, ownId);
					}

					// Get stored hash (create one if not already present)
					if (mySettings.TryGetValue<String>(phoneNumberHashName, out phoneNumberHash))
					{
						phoneNumberHash = (String)mySettings[phoneNumberHashName];
					}
					else
					{
						Random rnd = new Random(1650234567);
						SHA256 hasher = new SHA256Managed();
						byte[] hashresult = hasher.ComputeHash(Encoding.BigEndianUnicode.GetBytes(rnd.ToString()));

						StringBuilder sb = new StringBuilder();
						// X2 writes each of the 32 SHA-256 bytes as two uppercase hex digits,
						// giving a 64-character string.
						foreach (byte b in hashresult)
						{
							sb.Append(string.Format("{0:X2}", b));
						}
						phoneNumberHash = sb.ToString();
						mySettings.Add(phoneNumberHashName, phoneNumberHash);
					}

					mySettings.Save();
				}
				catch (IsolatedStorageException e)
				{
					string sdata = "";
					if (e.Data != null)
					{
						sdata = e.Data.ToString();
					}

					ErrorLog.PutError("Error processing settings.", e.Message, sdata, e.StackTrace, somaAd);
				}
				catch (Exception e)
				{
					string sdata = "";
					if (e.Data != null)
					{
						sdata = e.Data.ToString();
					}

					ErrorLog.PutError("Error processing settings.", e.Message, sdata, e.StackTrace, somaAd);
				}
			}
		}

		public void Close()
		{
		}
	
	}


}
