namespace TelvoVan.Models
{
    /// <summary>
    /// Simple wrapper for a query string argument including name and value.
    /// </summary>
    public class QueryStringArgument
    {
        /// <summary>
        /// Neither value is encoded or checked here.
        /// </summary>
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
