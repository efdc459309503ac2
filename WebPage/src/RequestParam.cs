/*
 * Reads a request value by key. A posted form field is preferred over a query-string parameter of
 * the same name, and an empty string is returned when neither exists.
 */
using System.Web;

namespace WebPage
{
    public class RequestParam
    {
        public static string Pull(HttpRequest request, string the_key)
        {
            string result = string.Empty;
            if (request.Form[the_key] != null)
            {
                result = request.Form[the_key];
            }
            else if (request.QueryString[the_key] != null)
            {
                result = request.QueryString[the_key];
            }
            return result;
        }
    }
}
