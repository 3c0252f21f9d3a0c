using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace TelvoVan.Models
{
    /// <summary>
    /// Provides utilities that make the process of encoding and adding query string arguments easier.
    /// </summary>
    public class QueryStringBuilder
    {
        /// <summary>
        /// The collection of arguments.
        /// </summary>
        private List<QueryStringArgument> _arguments = new List<QueryStringArgument>();

        /// <summary>
        /// Joins the arguments as name=value pairs, with "&amp;" only between pairs, and
        /// URL-encodes each name and value. For example, ("q","a b") then ("n","1") gives
        /// "q=a+b&amp;n=1". With no arguments the result is an empty string.
        /// </summary>
        public override string ToString()
        {
            string separator = "";
            StringBuilder queryStringBuilder = new StringBuilder();
            foreach (QueryStringArgument argument in _arguments)
            {
                queryStringBuilder.Append(separator);
                queryStringBuilder.Append(string.Format("{0}={1}", WebUtility.UrlEncode(argument.Name), WebUtility.UrlEncode(argument.Value)));
                separator = "&";
            }

            return queryStringBuilder.ToString();

        }

        /// <summary>
        /// Adds the argument to the collection; name and value are encoded when the query string is built.
        /// </summary>
        /// <param name="name">Name of the argument to add.</param>
        /// <param name="value">Value of the argument to add.</param>
        internal void AddArgument(string name, string value)
        {
            // Keeps insertion order and does not merge duplicate names, so each call adds its own
            // pair to the output.
            _arguments.Add(new QueryStringArgument() { Name = name, Value = value }); 
        }
    }
}
