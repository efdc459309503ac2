/*
 * Writes generated output into a shared folder named OutputFolder, placed beside the assembly's
 * parent directory. Raw files, bytes, photos, bitmaps, graphs and canvases each end up as one
 * cached file, named by the lowercase hex of an MD5 hash plus a type extension, and only that bare
 * file name is returned. Photo, graph and bytes-or-text overloads all reduce to CacheBitmap, which
 * saves a JPEG, and canvases reduce to CacheCanvas, which exports a PDF. The constructor prunes
 * the folder using a keep count read from resources. Output parameters load lazily on first use.
 */
using System;
using System.IO;
using System.Drawing;
using System.Security.Cryptography;
using Library;

namespace DataNetWeb {
/// <summary>WebOutput is a session-wide singleton.</summary>
public class WebOutput {
	//============================================================ WebOutput
	public WebOutput() {
		AssemblyInfo MyInfo = new AssemblyInfo();
		RPath = MyInfo.RPath;
		RName = RPath + DataNetWeb.RFile;
		// OutputFolder is read here, so any change to it only affects instances built afterwards.
		OPath = Path.GetFullPath(MyInfo.RPath + "..") + Path.DirectorySeparatorChar + OutputFolder + Path.DirectorySeparatorChar;
		OutputParam = null;
		ClearCache();
	}
	//============================================================ Accessors
	public string OutputPath {
		get {
			return OPath;
		}
	}
	public int GetOutputShow() {
		LoadParam();
		return OutputParam.GetInt32("OutputShow");
	}
	public string CacheFile(string name, string type) {
		string result = string.Empty;
		// Returns an empty string for a null or empty name or a missing file. Otherwise the source
		// file is moved, not copied, so it no longer exists at its old path afterwards.
		if(name != null && name.Length > 0 && File.Exists(name)) {
			byte[] data = RawFile.Read(name);
			byte[] md5_code = new MD5CryptoServiceProvider().ComputeHash(data);
			string md5_hex = ToHex(md5_code);
			string my_type = type;
			string my_name = md5_hex + '.' + my_type;
			string out_name = OPath + my_name;
			// An existing file with the same hash name is replaced, because File.Move fails if the
			// destination already exists.
			if(File.Exists(out_name)) {
				File.Delete(out_name);
			}
			File.Move(name, out_name);
			result = my_name;
		}
		return result;
	}
	public string CacheFile(byte[] data, string type) {
		string result = string.Empty;
		// Null or zero-length data returns an empty string and writes nothing.
		if(data != null && data.Length > 0) {
			byte[] md5_code = new MD5CryptoServiceProvider().ComputeHash(data);
			string md5_hex = ToHex(md5_code);
			string my_type = type;
			string my_name = md5_hex + '.' + my_type;
			string out_name = OPath + my_name;
			if(File.Exists(out_name)) {
				File.Delete(out_name);
			}
			RawFile.Write(out_name, data);
			result = my_name;
		}
		return result;
	}
	//************************************************************
	public string CachePhoto(string text, string blank) {
		int x = DataNetCommon.DataNetPhoto.Width;
		int y = DataNetCommon.DataNetPhoto.Height;
		return CachePhoto(text, blank, x, y);
	}
	public string CachePhoto(string text, string blank, int xsize, int ysize) {
		byte[] data = new byte[] {};
		// An empty string becomes an empty byte array and is passed to MakeBitmap like any other
		// data. Non-empty text must be valid Base64, or Convert throws.
		if(text.Length > 0) {
			data = Convert.FromBase64String(text);
		}
		return CachePhoto(data, blank, xsize, ysize);
	}
	public string CachePhoto(byte[] data, string blank) {
		int x = DataNetCommon.DataNetPhoto.Width;
		int y = DataNetCommon.DataNetPhoto.Height;
		return CachePhoto(data, blank, x, y);
	}
	public string CachePhoto(byte[] data, string blank, int xsize, int ysize) {
		//------------------------------------------------------------ Get jpg
		Bitmap jpg = DataNetCommon.DataNetPhoto.MakeBitmap(data, blank, new Size(xsize, ysize));
		//------------------------------------------------------------ Draw on white background
		int x = jpg.Width;
		int y = jpg.Height;
		// JPEG has no alpha channel, so the photo is drawn onto a white-filled bitmap first, which
		// gives any transparent areas a white background.
		Bitmap bmp = new Bitmap(x, y);
		Graphics g = Graphics.FromImage(bmp);
		g.FillRectangle(Brushes.White, 0, 0, x, y);
		g.DrawImage(jpg, 0, 0);
		g.Dispose();
		//------------------------------------------------------------ Save to cache
		string result = CacheBitmap(bmp);
		bmp.Dispose();
		jpg.Dispose();
		return result;
	}
	//************************************************************
	/// <summary>Returns the file name only.</summary>
	public string CacheBitmap(string text) {
		Bitmap bmp = null;
		// Empty input is cached as a 1x1 bitmap rather than returning an empty name.
		if(text.Length > 0) {
			bmp = Picture.FromBase64(text);
		}
		else {
			bmp = new Bitmap(1, 1);
		}
		string result = CacheBitmap(bmp);
		bmp.Dispose();
		return result;
	}
	/// <summary>Returns the file name only.</summary>
	public string CacheBitmap(byte[] data) {
		Bitmap bmp = null;
		if(data.Length > 0) {
			bmp = Picture.FromByte(data);
		}
		else {
			bmp = new Bitmap(1, 1);
		}
		string result = CacheBitmap(bmp);
		bmp.Dispose();
		return result;
	}
	/// <summary>Returns the file name only.</summary>
	public string CacheBitmap(Bitmap b) {
		// The bitmap is not disposed here, so the caller keeps ownership of it.
		byte[] md5_code = Imaging.MD5Hash(b);
		string md5_hex = ToHex(md5_code);
		string my_type = "JPG";
		string my_name = md5_hex + '.' + my_type;
		string out_name = OPath + my_name;
		// Unlike CacheFile, an existing file with this name is kept as it is, because the same
		// hash implies the same image.
		if(!File.Exists(out_name)) {
			//------------------------------------------------- JPG
			b.Save(out_name, System.Drawing.Imaging.ImageFormat.Jpeg);
		}
		return my_name;
	}
	//************************************************************
	/// <summary>Returns the file name only.</summary>
	public string CacheGraph(string text, int xsize, int ysize) {
		Graph g = new Graph();
		if(text.Length > 0) {
			//----------------------------------------------------- Pull content from text
			g.TextIn(text);
		}
		string result = CacheGraph(g, xsize, ysize);
		g.Reset();
		return result;
	}
	/// <summary>Returns the file name only.</summary>
	public string CacheGraph(byte[] data, int xsize, int ysize) {
		Graph g = new Graph();
		if(data.Length > 0) {
			//----------------------------------------------------- Pull content from data
			g.DataIn(data);
		}
		string result = CacheGraph(g, xsize, ysize);
		g.Reset();
		return result;
	}
	/// <summary>Returns the file name only.</summary>
	public string CacheGraph(Graph g, int xsize, int ysize) {
		//------------------------------------------------------------------ Keep a 4:3 aspect within limits
		if(xsize > ysize * 4 / 3) {
			// Width is cut to 4:3 of the height, otherwise height is set from the width. With
			// integer math, 1000x300 gives 400x300, 100x200 gives 100x75, and a height of 100
			// gives a width of 133.
			xsize = ysize * 4 / 3;
		}
		else {
			ysize = xsize * 3 / 4;
		}
		// After the ratio step, widths are clamped to between 80 and 800. For example, 50x50 first
		// becomes 50x37 and then 80x60.
		if(xsize < 80) {
			xsize = 80;
			ysize = 60;
		}
		if(xsize > 800) {
			xsize = 800;
			ysize = 600;
		}
		//------------------------------------------------------------------ Get bitmap
		Bitmap bmp = g.Draw(xsize, ysize);
		string result = CacheBitmap(bmp);
		bmp.Dispose();
		return result;
	}
	//************************************************************
	/// <summary>Returns the file name only.</summary>
	public string CacheCanvas(string text) {
		Canvas c = new Canvas();
		if(text.Length > 0) {
			//----------------------------------------------------- Pull content from text
			c.TextIn(text);
		}
		string result = CacheCanvas(c);
		c.Reset();
		return result;
	}
	/// <summary>Returns the file name only.</summary>
	public string CacheCanvas(byte[] data) {
		Canvas c = new Canvas();
		if(data.Length > 0) {
			//----------------------------------------------------- Pull content from data
			c.DataIn(data);
		}
		string result = CacheCanvas(c);
		c.Reset();
		return result;
	}
	/// <summary>Returns the file name only.</summary>
	public string CacheCanvas(Canvas c) {
		//------------------------------------------------------------------ PDF
		byte[] md5_code = c.MyMD5Hash;
		// The hash comes from the canvas itself, so an identical canvas reuses an existing PDF
		// without exporting again.
		string md5_hex = ToHex(md5_code);
		string my_type = "PDF";
		string my_name = md5_hex + '.' + my_type;
		string out_name = OPath + my_name;
		if(!File.Exists(out_name)) {
			//------------------------------------------------------------------ Empty directory
			string sub_folder = "Canvas";
			// The "Canvas" working folder, beside the assembly's parent directory, is emptied
			// before each new export.
			string MyPath = Path.GetFullPath(RPath + "..") + Path.DirectorySeparatorChar + sub_folder + Path.DirectorySeparatorChar;
			FileCache MyCache = new FileCache(MyPath);
			MyCache.FileClear();
			//------------------------------------------------------------------ Cache
			Canvas t = new Canvas();
			// The export runs on a fresh canvas that imports the caller's canvas, so the caller's
			// CacheDirectory is left unchanged.
			t.CacheDirectory = MyCache.path;
			t.Import(c, true);
			t.ExportToPDF(out_name);
			t.Reset();
		}
		return my_name;
	}
	public Canvas MakeDocument(string rname, string rfile, System.Collections.SortedList h) {
		Canvas new_can = new Canvas();
		//------------------------------------------------------------
		System.Collections.ArrayList del_these = new System.Collections.ArrayList();
		// Every path added to del_these is deleted in the finally block, whether the build
		// succeeds or throws.
		Template my_t = new Template();
		string my_syntax = string.Empty;
		try {
		if(rname.Length > 0) {
			//------------------------------------------------------------
			ResLoad my_res = new ResLoad();
			string my_temp = System.IO.Path.GetTempFileName();
			//------------------------------------------------------------ Extract template resource (syntax+images)
			del_these.Add(my_temp);
			// With a resource name, the template is extracted from RPath + rname + "|" + rfile
			// into a temp file. Without one, rfile is read directly as a path relative to RPath.
			my_res.Extract(RPath + rname + "|" + rfile, my_temp);
			//------------------------------------------------------------ template syntax path
			my_syntax = my_temp;
		}
		else {
			my_syntax = RPath + rfile;
		}
		//------------------------------------------------------------ template syntax
		TemplateInfo t_syntax = my_t.FileRead(my_syntax);
		//------------------------------------------------------------ template VNum
		if(t_syntax.Comments.TestValue("VNum")) {
			my_t.SubToken("$VNum", t_syntax.Comments.GetString("VNum"));
		}
		//------------------------------------------------------------ Apply images and comments, and update substitutions
		TemplateImages.Load(my_t, t_syntax, del_these, RPath, rname);
		//------------------------------------------------------------ Tokens
		foreach(string skey in h.Keys) {
			string this_arg = (string)h[skey];
			if(skey.StartsWith(TemplateImages.TagImage)) {
				//--------------------------------------------------------
				string sub_img = TemplateImages.SubPath(this_arg);
				// For an image key, a frame comment with the same suffix can give a crop
				// rectangle. An empty rectangle, or no such comment, keeps the uncropped SubPath
				// result.
				string scheck = TemplateImages.TagFrame + skey.Substring(TemplateImages.TagImage.Length);
				if(t_syntax.Comments.TestValue(scheck)) {
					//----------------------------------------------------
					System.Drawing.Rectangle crop = MyDrawing.ToRectangle(t_syntax.Comments.GetString(scheck));
					//----------------------------------------------------
					if(!crop.IsEmpty) {
						Bitmap raw_img = new Bitmap(this_arg);
						sub_img = TemplateImages.SubImage(crop, raw_img, this_arg, false);
						raw_img.Dispose();
					}
				}
				//--------------------------------------------------------
				my_t.SubToken("$" + skey, sub_img);
			}
			else {
				my_t.SubToken(skey, this_arg);
			}
		}
		//------------------------------------------------------------
		my_t.DoLogic();
		my_t.DoSub();
		my_t.ToCanvas(new_can);
		} finally {
		//------------------------------------------------------------ Clean up	
		foreach(string s_wipe in del_these) {
			File.Delete(s_wipe);
		}
		}
		return new_can;
	}
	//============================================================ Internal
	private void ClearCache() {
		ResLoad my_res = new ResLoad();
		InitFile my_init = new InitFile();
		my_init.FileText(my_res.LoadString(RName + "|OutputCache.Init"));
		// The FileKeep value from OutputCache.Init is handed to FileClear for the output folder.
		int keep = my_init.GetInt32("FileKeep");
		FileCache MyCache = new FileCache(OPath);
		MyCache.FileClear(keep);
	}
	private void LoadParam() {
		// The parameters load on the first GetOutputShow call and are then kept for later calls.
		if(OutputParam == null) {
			ResLoad my_res = new ResLoad();
			InitFile my_init = new InitFile();
			my_init.FileText(my_res.LoadString(RName + "|OutputParam.Init"));
			OutputParam = my_init;
		}
	}
	private string ToHex(byte[] d) {
		string r = string.Empty;
		int len = d.Length;
		for(int i = 0; i < len; ++i) {
			// Each byte becomes two lowercase hex digits, so 0x0A gives "0a". A 16-byte MD5 hash
			// becomes 32 characters.
			r += d[i].ToString("x").PadLeft(2, '0');
		}
		return r;
	}
	//============================================================ Data
	private string RPath;
	private string RName;
	private string OPath;
	private InitFile OutputParam;
	public static string OutputFolder = "Output";
}//class
}//namespace
