namespace Analytics
{
	/// <summary>
	/// Wrapper class around persisted settings for easily getting and setting configurable properties.
	/// </summary>
	internal class AppSettings
	{
		/// <summary>
		/// Key for the very first session start's timestamp.
		/// </summary>
		private const string InitialTimeStampKey = "Talvivik_InitialTimeStamp";

		/// <summary>
		/// Key for the max session store configuration.
		/// </summary>
		private const string MaxSessionsStoredKey = "Talvivik_MaxSessionsStored";

		/// <summary>
		/// Key for the file name of the current session store.
		/// </summary>
		private const string CurrentSessionStoreNameKey = "Talvivik_CurrentSessionStoreName";

		/// <summary>
		/// Key for the number of seconds within which a new session continues the previous one.
		/// </summary>
		private const string SessionContinueSecondsKey = "Talvivik_SessionContinueSeconds";

		/// <summary>
		/// Key for the flag for deferred session reporting.
		/// </summary>
		private const string EndOfSessionReportingKey = "Talvivik_EndOfSessionReporting";

		/// <summary>
		/// Key for the delay time in reporting sessions in seconds after launch of the application.
		/// </summary>
		private const string ReportDelayKey = "Talvivik_ReportDelay";

		/// <summary>
		/// Key for the API key.
		/// </summary>
		private const string ApiKeyKey = "Talvivik_APIKey";

		/// <summary>
		/// The default maximum number of sessions that can be stored locally before deleting the oldest sessions stored.
		/// </summary>
		private const int DefaultMaxSessionsStored = 10;

		/// <summary>
		/// The default number of seconds within which a new session continues the previous one.
		/// </summary>
		public const int DefaultSessionContinueSeconds = 10;

		/// <summary>
		/// The default for deferred session reporting.
		/// </summary>
		public const bool DefaultEndOfSessionReporting = true;

		/// <summary>
		/// The default report delay in seconds.
		/// </summary>
		public const int DefaultReportDelay = 0;

		public AppSettings()
		{
		}

		/// <summary>
		/// Gets or sets maximum number of sessions that can be stored locally before deleting the oldest sessions stored.
		/// </summary>
		public static int MaxStoredSessions
		{
			// Returns 10 until a value is stored. TrimSessions reads this each time it runs, so a
			// change applies at the next save.
			get { return SettingsCache.GetValue<int>(StringLookup.GetString(2143), DefaultMaxSessionsStored); }
			set { SettingsCache.SetValue(StringLookup.GetString(2143), value); }
		}

		/// <summary>
		/// Gets or sets the timestamp of the first time the app has started up.
		/// </summary>
		public static System.DateTime InitialTimeStamp
		{
			// Returns DateTime.MinValue until the first start has been stored, so that value means
			// "never recorded".
			get { return SettingsCache.GetValue<System.DateTime>(StringLookup.GetString(2192), System.DateTime.MinValue); }
			set { SettingsCache.SetValue(StringLookup.GetString(2192), value); }
		}

		/// <summary>
		/// Gets or sets the file name of the current session store.
		/// </summary>
		public static string CurrentSessionId
		{
			get { return SettingsCache.GetValue<string>(StringLookup.GetString(2239), string.Empty); }
			set { SettingsCache.SetValue(StringLookup.GetString(2239), value); }
		}

		/// <summary>
		/// Gets or sets the number of seconds within which a new session is considered a continuation of the previous one.
		/// </summary>
		public static int ContinueSessionSeconds
		{
			// Returns 10 until a value is stored.
			get { return SettingsCache.GetValue<int>(StringLookup.GetString(2300), DefaultSessionContinueSeconds); }
			set { SettingsCache.SetValue(StringLookup.GetString(2300), value); }
		}

		/// <summary>
		/// Gets or sets whether or not sessions are reported at the end of a session.
		/// </summary>
		public static bool EndOfSessionReporting
		{
			// Returns true until a value is stored.
			get { return SettingsCache.GetValue<bool>(StringLookup.GetString(2359), DefaultEndOfSessionReporting); }
			set { SettingsCache.SetValue(StringLookup.GetString(2359), value); }
		}

		/// <summary>
		/// Gets or sets the delay in seconds after launch before sessions are reported.
		/// </summary>
		public static int SendDelaySeconds
		{
			// Returns 0 until a value is stored, meaning no delay.
			get { return SettingsCache.GetValue<int>(StringLookup.GetString(2416), DefaultReportDelay); }
			set { SettingsCache.SetValue(StringLookup.GetString(2416), value); }
		}

		/// <summary>
		/// Gets or sets the API Key for reporting purposes.
		/// </summary>
		public static string ApiKey
		{
			get { return SettingsCache.GetValue<string>(StringLookup.GetString(2453), ""); }
			set { SettingsCache.SetValue(StringLookup.GetString(2453), value); }
		}
	}
}
