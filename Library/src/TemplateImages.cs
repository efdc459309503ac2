using System;
using System.Collections;
using System.IO;

namespace Library
{
	// Links the images a template names in its comments ("ImageX" = entry) to the template's "$ImageX" tokens:
	// each image is extracted to a temporary file (added to the caller's list for deletion) whose name the token gets.
	public class TemplateImages
	{
		public const string TagImage = "Image";

		public static void Load(Template t, TemplateInfo info, ArrayList temp_list, string rpath)
		{
			Load(t, info, temp_list, rpath, "");
		}

		public static void Load(Template t, TemplateInfo info, ArrayList temp_list, string rpath, string rname)
		{
			ResLoad res = new ResLoad();
			foreach (string key in info.Comments.ListValue())
			{
				if (!key.StartsWith(TagImage)) continue;
				string src = rpath + (rname.Length > 0 ? rname + "|" : "") + info.Comments.GetString(key);
				string fname = Path.GetTempFileName();
				temp_list.Add(fname);
				res.Extract(src, fname);
				t.SubToken("$" + key, CanvasEscape.Out(fname).Replace("\\", "\\\\"));
			}
		}
	}
}
