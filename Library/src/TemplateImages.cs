using System;
using System.Collections;
using System.Drawing;
using System.IO;

namespace Library
{
	// Links the images a template names in its comments ("ImageX" = entry) to the template's "$ImageX" tokens:
	// each image is extracted to a temporary file (added to the caller's list for deletion) whose name the token gets.
	public class TemplateImages
	{
		public const string TagImage = "Image";
		// a comment "FrameX" = "x,y,width,height" crops the image given for "ImageX"
		public const string TagFrame = "Frame";

		// the text of a "$ImageX" token that names an image file
		public static string SubPath(string fname)
		{
			return CanvasEscape.Out(fname).Replace("\\", "\\\\");
		}

		// the crop of an image as token text: written over the image's own file when replace is set,
		// else to a file of the temporary folder named after the image and the crop
		public static string SubImage(Rectangle crop, Bitmap raw, string fname, bool replace)
		{
			string out_name = replace ? fname : Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(fname) + "_" + crop.X + "_" + crop.Y + "_" + crop.Width + "_" + crop.Height + ".png");
			Rectangle r = Rectangle.Intersect(crop, new Rectangle(Point.Empty, raw.Size));
			using (Bitmap part = raw.Clone(r, raw.PixelFormat))
			{
				part.Save(out_name, System.Drawing.Imaging.ImageFormat.Png);
			}
			return SubPath(out_name);
		}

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
