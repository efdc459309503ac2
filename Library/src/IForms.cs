/*
 * Declares callback delegate types that fix the signatures of methods taking strings, two floats
 * or a flag, and returning a value.
 */
using System.Drawing;
using System.Xml;

namespace Library
{
    public delegate object CallbackExecute(
		string s, string n);
    public delegate XmlElement CallbackGetElement();
	public delegate InitFile CallbackGetInit();
	public delegate string CallbackGetString(string n);
    public delegate Bitmap CallbackSignature(
		float r, float b);
    public delegate bool CallbackStatus(bool dirty);
}
