namespace Analytics
{
	/// <summary>
	/// An object that reads itself from and writes itself to a report stream.
	/// </summary>
	internal interface IEventHandler
	{
		void HandleRequest(ReadAdapter reader);

		void HandleResponse(ReportStreamWriter writer);
	}
}
