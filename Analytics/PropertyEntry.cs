namespace Analytics
{
    /// <summary>
    /// A named property of the device, sent in the report's header.
    /// </summary>
    class PropertyEntry : IReportSerializable
    {
        public string Name { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// Name is read first and Value second, matching WriteToStream. An empty string written
        /// here reads back as null.
        /// </summary>
        public void ReadFromStream(ReportStreamReader reader)
        {
            Name = reader.ReadString();
            Value = reader.ReadString();
        }

        public void WriteToStream(ReportStreamWriter writer)
        {
            writer.Write(Name);
            writer.Write(Value);
        }
    }
}
