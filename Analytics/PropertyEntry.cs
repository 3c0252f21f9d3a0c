namespace Analytics
{
    /// <summary>
    /// A named property of the device, sent in the report's header.
    /// </summary>
    class PropertyEntry : IEventHandler
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public void HandleRequest(ReadAdapter reader)
        {
            Name = reader.ReadString();
            Value = reader.ReadString();
        }

        public void HandleResponse(ReportStreamWriter writer)
        {
            writer.Write(Name);
            writer.Write(Value);
        }
    }
}
