/*
 * Stores data in view state compressed with CompLZW and reads it back. Byte arrays are the base
 * layer. Strings go through UTF-8 on top of it. ProdProfile and Packet objects are saved as markup
 * wrapped in a <Profile> or <Packet> root and rebuilt by MarkupIn with that root name. Each Get
 * must use the same key and type as the Set that wrote it.
 */
using System.Text;
using System.Web;
using System.Web.UI;
using Library;

namespace WebPage
{
    public class ViewStateCompress
    {
        public static byte[] GetFile(StateBag view_state, string the_key)
        {
            // The stored value is cast to byte[], so a key holding another type throws
            // InvalidCastException.
            return CompLZW.CompOut((byte[])view_state[the_key]);
        }
        public static void SetFile(StateBag view_state, string the_key, byte[] the_data)
        {
            view_state[the_key] = CompLZW.CompIn(the_data);
        }
        public static string GetString(StateBag view_state, string the_key)
        {
            byte[] test = GetFile(view_state, the_key);
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetString(test);
        }
        public static void SetString(StateBag view_state, string the_key, string the_data)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            byte[] test = encoding.GetBytes(the_data);
            SetFile(view_state, the_key, test);
        }
        public static ProdProfile GetProfile(StateBag view_state, string the_key)
        {
            // A new profile is built from the stored markup, so it is a separate object from the
            // profile that was saved.
            ProdProfile profile = new ProdProfile();
            profile.MarkupIn(GetString(view_state, the_key), "Profile");
            return profile;
        }
        public static void SetProfile(StateBag view_state, string the_key, ProdProfile the_data)
        {
            // The output of MarkupOut(false) is wrapped in a Profile root with CRLF line breaks,
            // and GetProfile reads it back under that same root name.
            SetString(view_state, the_key, "<Profile>\r\n" + the_data.MarkupOut(false) + "</Profile>\r\n");
        }
        public static Packet GetPacket(StateBag view_state, string the_key)
        {
            Packet packet = new Packet();
            packet.MarkupIn(GetString(view_state, the_key), "Packet");
            return packet;
        }
        public static void SetPacket(StateBag view_state, string the_key, Packet the_data)
        {
            // The same wrapping is used with a Packet root, which GetPacket reads back.
            SetString(view_state, the_key, "<Packet>\r\n" + the_data.MarkupOut(false) + "</Packet>\r\n");
        }
    }
}
