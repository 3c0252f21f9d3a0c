namespace Analytics
{
	/// <summary>
	/// An object that reads itself from and writes itself to a report stream.
	/// </summary>
	internal interface IReportSerializable
	{
		/// <summary>
		/// Implementations must read fields in exactly the order WriteToStream writes them.
		/// </summary>
		void ReadFromStream(ReportStreamReader reader);

		void WriteToStream(ReportStreamWriter writer);
	}
}
