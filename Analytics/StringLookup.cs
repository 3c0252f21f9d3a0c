using System.Collections.Generic;

namespace Analytics
{
	/// <summary>
	/// The SDK's string table. Only the texts the code works with are known; the others are log texts, left empty.
	/// </summary>
	internal class StringLookup
	{
		private static readonly Dictionary<int, string> Table = new Dictionary<int, string>
		{
			{ 1353, "Session_" }, { 1530, "GMT" }, { 1537, "+" }, { 1540, "-" }, { 2140, "_" },
			{ 2143, "Talvivik_MaxSessionsStored" }, { 2192, "Talvivik_InitialTimeStamp" },
			{ 2239, "Talvivik_CurrentSessionStoreName" }, { 2300, "Talvivik_SessionContinueSeconds" },
			{ 2359, "Talvivik_EndOfSessionReporting" }, { 2416, "Talvivik_ReportDelay" }, { 2453, "Talvivik_APIKey" },
			{ 3215, "/" }, { 3218, "*" }, { 3680, "Telemetry" }
		};

		/// <summary>
		/// Unknown ids return an empty string, never null, so callers can concatenate the result
		/// without a null check.
		/// </summary>
		public static string Get(int id)
		{
			string text;
			return Table.TryGetValue(id, out text) ? text : string.Empty;
		}

		/// <summary>
		/// Same lookup as Get under another name; both return identical results.
		/// </summary>
		public static string GetString(int id)
		{
			return Get(id);
		}
	}
}
