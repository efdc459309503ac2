/*
 * Converts strings, as UTF-8, and raw bytes to and from Base64 text for use as cookie values. Each
 * Get reverses its matching Put. Malformed Base64 makes the Get methods throw FormatException.
 */
using System;
using System.Text;

namespace WebPage
{
    public class MyCookie
    {
        public static string PutString(string my_string)
        {
            return Convert.ToBase64String(new UTF8Encoding().GetBytes(my_string));
        }
        public static string GetString(string my_cookie)
        {
            return new UTF8Encoding().GetString(Convert.FromBase64String(my_cookie));
        }
        public static string PutFile(byte[] my_file)
        {
            return Convert.ToBase64String(my_file);
        }
        public static byte[] GetFile(string my_cookie)
        {
            return Convert.FromBase64String(my_cookie);
        }
    }
}
