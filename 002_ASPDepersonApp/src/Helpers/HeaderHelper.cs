/*
 * Flattens a header dictionary into one key=value string for the traffic log.
 */
using Microsoft.AspNetCore.Http;

namespace ASP.Deperson.App.Helpers
{
    public class HeaderHelper
    {
        public static string DumpHeaders(IHeaderDictionary headers)
        {
            var result = string.Empty;

            foreach (var key in headers.Keys)
            {
                // Each pair ends with a comma, so the result keeps a trailing comma, and an empty
                // dictionary yields an empty string.
                result += $"{key}={headers[key]},";
            }

            return result;
        }
    }
}
