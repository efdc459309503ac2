/*
 * Writes the canvas contents to a PDF 1.3 file, keeping a running byte count L of everything
 * written so that each object's start offset can be stored in objects and emitted as the
 * cross-reference table at the end. Objects are written in a fixed order: document info, one Type1
 * font for each standard font in use, LZW-compressed 1-bit masks, LZW-compressed RGB images, a
 * shared resource dictionary, the catalog, the page tree, and then a content stream plus a page
 * object per page. References between objects are worked out by reading objects.Count at each
 * stage, so any change to that order shifts every object number after it. Coordinates come in
 * twips and become points through *72/1440, with y flipped because PDF measures upward from the
 * bottom of the page. The private helpers format numbers, build octal escapes and write strings
 * one byte per character.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;
namespace Library
{
public partial class Canvas {
/// <summary>
/// Every object number and reference below is derived from contents, fonts and state.page, so these
/// must be filled in before the call.
/// </summary>
public void ExportToPDF(string fname) {
	int i,n;
	int j;
	int zip;
	FileStream f;
	string name;
	int L;
	ArrayList objects;
	int ized;
	int was;
	int start_stm;
	int fref_cnt;

	Hashtable mask_flag;
	Hashtable data_flag;

	ArrayList std_list;
	ArrayList use_list;

	int start_res,start_cat,start_page;

	bool x_res;
	PDF_Font t;
	MyContent c;
	MyImage s;
	Bitmap b;
	int x,y;
	byte[] z;
	int[] p;
	PDF_Table linked=null;
	PDF_Bits buffer=null;
	int initial=0;
	int mode=0;
	int afterword=0;
	int word=0;
	string tablist="";
	string tab="";
	int letter=0;
	string add="";
	MyContent ca;
	MyImage sa;
	Bitmap ba;
	int xa,ya;
	byte[] za;
	Bitmap na;
	Graphics nb;
	int[] pa;
	int pcount;
	PDF_Table linkedz=null;
	PDF_Bits bufferz=null;
	int initialz=0;
	int modez=0;
	int afterwordz=0;
	int wordz=0;
	string tablistz="";
	string tabz="";
	int letterz=0;
	string addz="";
	int m1,m2,m3,m4;
	int h;
	PDF_Font tz;
	int page;
	InfoPage ipage;
	Size size;
	int xsize,ysize;
	Color ccolor,dcolor;
	int ffnum;
	int fontsize;
	string pdf;
	int n1;
	int ft;
	MyContent cb=null;
		MyImage si;
		int w1;
		int h1;
		int x1;
		int y1;
		int imgnum;
		int refnum;
		int jj;
		MyPoly sp;
		int numpoints;
		int xx;
		int yy;
		MyLine sc;
		int x2;
		int y2;
		int w2;
		MyWord ss;
		MyFont tm;
		string strx;
		int s1;
		string out1;
		int fsize;
		MyFont tf;
		int w4,x5,x6,s2,x7;
	int q;
	zip=0;
	// FileMode.Create replaces any existing file of this name.
	f=new FileStream(fname,FileMode.Create,FileAccess.Write);
	// The title is the part after the last backslash; with no backslash LastIndexOf returns -1 and
	// the whole path is kept.
	name=fname.Substring(fname.LastIndexOf("\\")+1);
	L=0;
	objects=new ArrayList();
	ized=0;
	was=0;
	start_stm=0;
	fref_cnt=0;
	mask_flag=new Hashtable();  
	data_flag=new Hashtable();  
	use_list=new ArrayList();
	use_list.Add(new PDF_Font("Times-Roman"));
	use_list.Add(new PDF_Font("Times-Bold"));
	use_list.Add(new PDF_Font("Times-Italic"));
	use_list.Add(new PDF_Font("Times-BoldItalic"));
	use_list.Add(new PDF_Font("Helvetica"));
	use_list.Add(new PDF_Font("Helvetica-Bold"));
	use_list.Add(new PDF_Font("Helvetica-Oblique"));
	use_list.Add(new PDF_Font("Helvetica-BoldOblique"));
	use_list.Add(new PDF_Font("Courier"));
	use_list.Add(new PDF_Font("Courier-Bold"));
	use_list.Add(new PDF_Font("Courier-Oblique"));
	use_list.Add(new PDF_Font("Courier-BoldOblique"));
	std_list=new ArrayList();
	start_res=0;
	start_cat=0;
	start_page=0;
	x_res=false;
	t=null;
	c=null;
	s=null;
	b=null;
	x=0;
	y=0;
	z=null;
	p=null;
	linked=null;
	buffer=null;
	initial=0;
	mode=0;
	afterword=0;
	word=0;
	tablist="";
	tab="";
	letter=0;
	add="";
	ca=null;
	sa=null;
	ba=null;
	xa=0;
	ya=0;
	za=null;
	na=null;
	nb=null;
	pa=null;
	pcount=0;
	linkedz=null;
	bufferz=null;
	initialz=0;
	modez=0;
	afterwordz=0;
	wordz=0;
	tablistz="";
	tabz="";
	letterz=0;
	addz="";
	m1=0;
	m2=0;
	m3=0;
	m4=0;
	h=0;
	page=0;
	ipage=null;
	size=Size.Empty;
	xsize=0;
	ysize=0;
	ccolor=Color.Empty;
	dcolor=Color.Empty;
	ffnum=0;
	fontsize=0;
	pdf="";
	n1=0;
	cb=null;
	si=null;
	w1=0;
	h1=0;
	x1=0;
	y1=0;
	jj=0;
	sp=null;
	numpoints=0;
	xx=0;
	yy=0;
	sc=null;
	x2=0;
	y2=0;
	w2=0;
	ss=null;
	tm=null;
	strx="";
	s1=0;
	out1="";
	fsize=0;
	tf=null;
	w4=0;
	x5=0;
	x6=0;
	s2=0;
	x7=0;
	// Each object's offset is pushed onto objects before it is written, so its object number is
	// objects.Count right afterwards and the list doubles as the xref offsets.
	L+=WriteString(f,"%PDF-1.3\r\n");
	objects.Add(L);

	n=objects.Count; L+=WriteString(f,n.ToString()+" 0 obj\r\n<<\r\n");
	L+=WriteString(f,"  /Title ("+name+")\r\n");
	L+=WriteString(f,"  /Creator (.NET Canvas Version 1)\r\n");
	L+=WriteString(f,"  /Producer (Copyright 2003-2015 TelnoVio, Inc.)\r\n");
	L+=WriteString(f,"  /CreationDate (D:"+DateTime.Now.ToString("yyyyMMddHHmmss")+")\r\n");
	L+=WriteString(f,">>\r\nendobj\r\n");
	// Object 1 is the info dictionary, which the trailer points to through /Info.
	ized=objects.Count;

	q=fonts.Count;

	// Maps each canvas font onto one of the twelve standard fonts in use_list: base 0 for Times, 4
	// for the sans names listed, 8 for Courier, plus 1 for bold and 2 for italic. A bold italic
	// Arial font gets 4+1+2=7, Helvetica-BoldOblique. std_list keeps that index per canvas font
	// for the Tf operator.
	for(i=0;i<q;i++) {
		tf=(MyFont)fonts[i];
		fsize=0;
		if (tf.name.IndexOf("Arial")!=-1 
		|| tf.name.IndexOf("Calibri")!=-1
		|| tf.name.IndexOf("Century Gothic")!=-1
		|| tf.name.IndexOf("Tahoma")!=-1
		|| tf.name.IndexOf("Sans")!=-1) {
			fsize=4;
		} else if (tf.name.IndexOf("Courier")!=-1) {
			fsize=8;
		}
		if (tf.bold) fsize+=1;
		if (tf.italic) fsize+=2;
		std_list.Add(fsize);
		tz=(PDF_Font)use_list[fsize];
		tz.f_ref=true;
	}
	// was is the count before the font objects, so counting up from it again in the same use_list
	// order gives each font's object number.
	was=objects.Count;

	q=use_list.Count;
	// Only standard fonts flagged above get an object, and they are written in use_list order.
	for(i=0;i<q;i++) {
		tz=(PDF_Font)use_list[i];
		if (tz.f_ref==true) {
			objects.Add(L);
	n=objects.Count; L+=WriteString(f,n.ToString()+" 0 obj\r\n<<\r\n");
	L+=WriteString(f,"  /Type /Font\r\n");
	L+=WriteString(f,"  /Subtype /Type1\r\n");
	L+=WriteString(f,"  /BaseFont /"+tz.f_name+"\r\n");
	L+=WriteString(f,"  /Encoding /WinAnsiEncoding\r\n");
	L+=WriteString(f,">>\r\nendobj\r\n");
		}
	}
	// fref_cnt marks where the mask objects begin: mask k (1-based) is object fref_cnt+k.
	fref_cnt=objects.Count;


	q=contents.Count;
	// First image pass: a stencil mask is written only for bitmaps that Imaging.HasMask accepts,
	// and cached compressed bytes are reused when the image's cache is valid.
	for(i=0;i<q;i++) {
		c=(MyContent)contents[i];
		if (c is MyImage) {
			s=(MyImage)c;
			b=s.bshow;
			if (b!=null) {
				x=b.Size.Width;
				y=b.Size.Height;
				if (Imaging.HasMask(b)) {
					z=null;
					if (s.CacheValid) z=CacheIn(s.CacheFile("PDF_Mask"));
					if (z==null) {
						// Builds the mask row by row, eight pixels per byte with the leftmost
						// pixel in the high bit; a pixel whose top byte is 0 becomes a 1 bit.
						p=Imaging.GetPixels(b);
						linked=new PDF_Table();
						buffer=new PDF_Bits();
						initial=0;
						mode=0;
				
						// LZW starts with 9-bit codes and a clear code, so decoding begins with a
						// fresh table.
						initial=9;
						mode=linked.c_cc;
						buffer.Data(initial,mode);
			
						afterword=0;
						word=0;
						tablist="";
						tab="";
						for(m1=0;m1<y;m1++) {
							for(m2=0;m2<x;m2+=8) {
								letter=0;
								for(m3=0;m3<8;m3++) {
									letter=letter<<1;
									m4=0;
									// Past the right edge m4 stays 0, so padding bits come out as
									// 1 and every row starts on a new byte. A width of 10 gives
									// two bytes per row, the last six bits set.
									if (m2+m3<x) {
										m4=(int)p[m1*x+m2+m3];
									}
									h=((m4>>24)&0xFF);
									if (h==0) {
										letter=letter|1;
									}
								}
				
								// Each byte is carried as a one-char string so the table can look
								// up the growing sequence tablist by string.
								add=new String((char)letter,1);
								tab=tablist+add;
								word=linked.Find(tab);
								// The sequence plus this byte is unknown: emit the code of the
								// known prefix, add the new sequence, and restart from this single
								// byte.
								if (word==-1) {
									word=letter;
									tablist=add;
									mode=afterword;
									buffer.Data(initial,mode);
									linked.Add(tab);
									// When snum reaches 1<<initial the code width grows by one; at
									// 12 bits a clear code is sent instead and both table and
									// width go back to 9.
									if (linked.snum==(1<<initial)) {
										if (initial==12) {
											mode=linked.c_cc;
											buffer.Data(initial,mode);
											linked.Init();
											initial=9;
										} else {
											initial++;
										}
									}
								} else {
									tablist=tab;
								}
							   // afterword keeps the last code found, or the byte itself after a
							   // restart; it is what gets emitted when the sequence next fails to
							   // grow.
							   afterword=word;
							}
						}
						// Flushes the pending code, then the end-of-data code, before taking the
						// packed bytes.
						mode=afterword;
						buffer.Data(initial,mode);
						mode=linked.c_eoi;
						buffer.Data(initial,mode);
						z=buffer.Get();
						if (s.CacheValid) CacheOut(s.CacheFile("PDF_Mask"),z);
					}
					objects.Add(L);
	n=objects.Count; L+=WriteString(f,n.ToString()+" 0 obj\r\n<<\r\n");
	L+=WriteString(f,"  /Type /XObject\r\n");
	L+=WriteString(f,"  /Subtype /Image\r\n");
	L+=WriteString(f,"  /ImageMask true\r\n");
	L+=WriteString(f,"  /Width "+x.ToString()+"\r\n");
	L+=WriteString(f,"  /Height "+y.ToString()+"\r\n");
	L+=WriteString(f,"  /BitsPerComponent 1\r\n");
	L+=WriteString(f,"  /Length "+z.Length.ToString()+"\r\n");
	L+=WriteString(f,"  /Filter /LZWDecode\r\n");
	L+=WriteString(f,">>\r\nstream\r\n");
	f.Write(z,0,z.Length);
	L+=z.Length;
	L+=WriteString(f,"\r\nendstream\r\nendobj\r\n");
				// mask_flag holds the mask's 1-based position after the fonts, or 0 when there is
				// none, keyed by content index; the data pass reads it to add /Mask.
				mask_flag[i]=objects.Count-fref_cnt;
				} else {
					mask_flag[i]=0;
				}
			} else {
				mask_flag[i]=0;
			}
		}
	}

	// x_res tells the resource dictionary whether any image object was written.
	x_res=false;

	// Image object k (1-based) in the next pass is object start_stm+k.
	start_stm=objects.Count;

	q=contents.Count;
	// Second image pass writes colour data for each image that has a bitmap, masked or not.
	for(i=0;i<q;i++) {
		ca=(MyContent)contents[i];
		if (ca is MyImage) {
			sa=(MyImage)ca;
			ba=sa.bshow;
			if (ba!=null) {
				xa=ba.Size.Width;
				ya=ba.Size.Height;
				za=null;
				if (sa.CacheValid) za=CacheIn(sa.CacheFile("PDF_Data"));
				if (za==null) {
					// The bitmap is drawn onto white first, so partly transparent pixels are
					// blended with white before the alpha byte is dropped.
					na=new Bitmap(xa,ya);
					nb=Graphics.FromImage(na);
					nb.FillRectangle(Brushes.White,0,0,xa,ya);
					nb.DrawImage(ba,0,0);
					nb.Dispose();
					pa=Imaging.GetPixels(na);
					na.Dispose();
					pcount=xa*ya;
					linkedz=new PDF_Table();
					bufferz=new PDF_Bits();
					initialz=0;
					modez=0;
					afterwordz=0;
					wordz=0;
					tablistz="";
					tabz="";
				
					initialz=9;
					modez=linkedz.c_cc;
					bufferz.Data(initialz,modez);
			
					for(jj=0;jj<pcount;jj++) {	
						// Each pixel gives its three lower bytes, highest first: for 0xFF336699
						// the bytes are 0x33, 0x66, 0x99 and the top byte is ignored.
						letterz=(int)pa[jj];	// 24bits
						for(j=0;j<3;j++) {
							h1=((letterz>>((2-j)*8))&0xFF);
							addz=new String((char)h1,1);
							tabz=tablistz+addz;
							wordz=linkedz.Find(tabz);
							// Same LZW step as the mask pass, run over the byte stream of all
							// pixels.
							if (wordz==-1) {
								wordz=h1;
								tablistz=addz;
								modez=afterwordz;
								bufferz.Data(initialz,modez);
								linkedz.Add(tabz);
								if (linkedz.snum==(1<<initialz)) {
									if (initialz==12) {
										modez=linkedz.c_cc;
										bufferz.Data(initialz,modez);
										linkedz.Init();
										initialz=9;
									} else {
										initialz++;
									}
								}
							} else {
								tablistz=tabz;
							}
						   afterwordz=wordz;
						} // j
					}
					modez=afterwordz;
					bufferz.Data(initialz,modez);
					modez=linkedz.c_eoi;
					bufferz.Data(initialz,modez);
					za=bufferz.Get();
					if (sa.CacheValid) CacheOut(sa.CacheFile("PDF_Data"),za);
				}
				objects.Add(L);
	n=objects.Count; L+=WriteString(f,n.ToString()+" 0 obj\r\n<<\r\n");
	L+=WriteString(f,"  /Type /XObject\r\n");
	L+=WriteString(f,"  /Subtype /Image\r\n");
	L+=WriteString(f,"  /Width "+xa.ToString()+"\r\n");
	L+=WriteString(f,"  /Height "+ya.ToString()+"\r\n");
	L+=WriteString(f,"  /BitsPerComponent 8\r\n");
	L+=WriteString(f,"  /ColorSpace /DeviceRGB\r\n");
	L+=WriteString(f,"  /Length "+za.Length.ToString()+"\r\n");
	L+=WriteString(f,"  /Filter /LZWDecode\r\n");
				// A nonzero mask_flag links the stencil mask written in the first pass.
				n=(int)mask_flag[i];
				if (n>0) {
					L+=WriteString(f,"  /Mask "+(fref_cnt+n).ToString()+" 0 R\r\n");
				}
				L+=WriteString(f,">>\r\nstream\r\n");
				f.Write(za,0,za.Length);
				L+=za.Length;
				L+=WriteString(f,"\r\nendstream\r\nendobj\r\n");
				// data_flag holds the image's 1-based position; the resources name it /I(n-1) and
				// pages draw it by that name.
				data_flag[i]=objects.Count-start_stm;
				x_res=true;
			} else {
				data_flag[i]=0;
			}
		}
	}

	// One resource dictionary shared by every page through the page tree.
	objects.Add(L);
	n=objects.Count; L+=WriteString(f,n.ToString()+" 0 obj\r\n<<\r\n");
	L+=WriteString(f,"  /Font\r\n  <<\r\n");

	q=use_list.Count;
	for(i=0;i<q;i++) {
		t=(PDF_Font)use_list[i];
		// Names are /F plus the use_list index, matching the std_list values used in Tf; with
		// fonts mapped to 0 and 4 and was=1, /F0 is object 2 and /F4 object 3.
		if (t.f_ref) {
			was++;
			L+=WriteString(f,"    /F"+i.ToString()+" "+was.ToString()+" 0 R\r\n");
		}
	}
	L+=WriteString(f,"  >>\r\n");

	if (x_res) {
		L+=WriteString(f,"  /XObject\r\n  <<\r\n");

		q=contents.Count;
		for(i=0;i<q;i++) {
			cb=(MyContent)contents[i];
			if (cb is MyImage) {
				n=(int)data_flag[i];
				if (n>0) {
					L+=WriteString(f,"    /I"+(n-1).ToString()+" "+(start_stm+n).ToString()+" 0 R\r\n");
				}
			}
		}
		L+=WriteString(f,"  >>\r\n");
	}
	L+=WriteString(f,">>\r\nendobj\r\n");

	// The resource dictionary was the last object added, so start_res equals its object number.
	start_res=objects.Count;
	objects.Add(L);
	n=objects.Count; L+=WriteString(f,n.ToString()+" 0 obj\r\n<<\r\n");
	L+=WriteString(f,"  /Type /Catalog\r\n");
	// The page tree comes right after the catalog, hence one past the catalog's own number.
	q=objects.Count+1;
	L+=WriteString(f,"  /Pages "+q.ToString()+" 0 R\r\n");
	L+=WriteString(f,">>\r\nendobj\r\n");

	// start_cat is the catalog's object number, used as /Root in the trailer.
	start_cat=objects.Count;
	objects.Add(L);
	n=objects.Count; L+=WriteString(f,n.ToString()+" 0 obj\r\n<<\r\n");
	L+=WriteString(f,"  /Type /Pages\r\n");
	L+=WriteString(f,"  /Kids\r\n  [\r\n");
	// Each page takes two objects after the page tree, content stream then page object, so page p
	// is object pages+2p.
	for(page=1;page<=state.page.total;page++) {
		q=objects.Count+(page*2);
		L+=WriteString(f,"    "+q.ToString()+" 0 R\r\n");
	}
	L+=WriteString(f,"  ]\r\n");
	L+=WriteString(f,"  /Count "+state.page.total.ToString()+"\r\n");
	L+=WriteString(f,"  /Resources "+start_res.ToString()+" 0 R\r\n");
	// Default MediaBox in points from twips; 12240 by 15840 twips gives 612 by 792, with integer
	// division dropping any fraction.
	m1=state.page.psize.Width*72/1440;
	m2=state.page.psize.Height*72/1440;
	L+=WriteString(f,"  /MediaBox [ 0 0 "+m1.ToString()+" "+m2.ToString()+" ]\r\n");
	L+=WriteString(f,">>\r\nendobj\r\n");

	// start_page is the page tree's object number, used as /Parent by each page.
	start_page=objects.Count;

	for(page=1;page<=state.page.total;page++) {
		ipage=(InfoPage)state.page.list[page-1];
		size=Size.Empty;
		size.Width=ipage.size.Width;
		size.Height=ipage.size.Height;
		xsize=size.Width*72/1440;
		ysize=size.Height*72/1440;
		// Stroke colour ccolor, fill colour dcolor and the current font are tracked per page so
		// RG, rg and Tf are emitted only on change; ffnum -1 forces Tf for the first word.
		ccolor=Color.Black;
		dcolor=Color.Black;
		ffnum=-1;
		fontsize=0;
		pdf="";
		n1=0;
		// With render 0 the contents are drawn in four passes, one per cb.type from 1 to 4, so
		// later types paint over earlier ones; otherwise n1 is 0 and one pass with ft 0 draws
		// every item in list order.
		if (ipage.render==0) n1=4;
		for(ft=System.Math.Sign(n1);ft<=n1;ft++) {
			q=contents.Count;
			for(i=0;i<q;i++) {
				cb=(MyContent)contents[i];
				if (cb.page==page) {
					if (ft==0 || ft==cb.type) {
						if (cb is MyImage) {
							si=(MyImage)cb;
							w1=si.sdraw.Width*72/1440;
							h1=si.sdraw.Height*72/1440;
							x1=si.pdraw.X*72/1440;
							// The cm matrix scales the unit image square to w1 by h1 points placed
							// at x1,y1; y1 is the bottom edge because PDF measures upward.
							y1=ysize-si.pdraw.Y*72/1440-h1;
							imgnum=(int)data_flag[i];
							refnum=si.refer;
							// An image with refer set draws the image object of the content it
							// refers to, so a shared picture is stored once.
							if (refnum!=-1) {
								imgnum=(int)data_flag[refnum];
							}
							if (imgnum>0) {
								pdf+="q\r\n";
								pdf+="  "+w1.ToString()+" 0 0 "+h1.ToString()+" "+x1.ToString()+" "+y1.ToString()+" cm\r\n";
								pdf+="  /I"+(imgnum-1).ToString()+" Do\r\n";
								pdf+="Q\r\n";
							}
						}
				
						if (cb is MyPoly) {
							sp=(MyPoly)cb;
							if (sp.d_line && ccolor!=sp.c_line) {
								ccolor=sp.c_line;
								pdf+=" "+ToReal(((decimal)ccolor.R)/255.0m,2);
								pdf+=" "+ToReal(((decimal)ccolor.G)/255.0m,2);
								pdf+=" "+ToReal(((decimal)ccolor.B)/255.0m,2);
								pdf+=" RG";
							}
							if (sp.d_fill && dcolor!=sp.c_fill) {
								dcolor=sp.c_fill;
								pdf+=" "+ToReal(((decimal)dcolor.R)/255.0m,2);
								pdf+=" "+ToReal(((decimal)dcolor.G)/255.0m,2);
								pdf+=" "+ToReal(((decimal)dcolor.B)/255.0m,2);
								pdf+=" rg";
							}
							// Line width is at least one point: a 10-twip width rounds down to 0
							// and is raised to 1.
							w1=sp.wide*72/1440;
							if (w1<1) w1=1;
							pdf+=" "+ToReal(w1,1)+" w";
							numpoints=sp.points.Length;
							for(j=0;j<numpoints;j++) {
								xx=sp.points[j].X*72/1440;
								yy=ysize-sp.points[j].Y*72/1440;
								if (j==0) {
									pdf+=" "+xx.ToString()+" "+yy.ToString()+" m";
								} else {
									pdf+=" "+xx.ToString()+" "+yy.ToString()+" l";
								}
							}
							// h closes the path; B fills and strokes, f only fills, S only
							// strokes.
							pdf+=" h";
							if (sp.d_fill) {
								if (sp.d_line) {
									pdf+=" B";
								} else {
									pdf+=" f";
								}
							} else if (sp.d_line) {
								pdf+=" S";
							}
							pdf+="\r\n";
						}
				
						if (cb is MyLine) {
							sc=(MyLine)cb;
							if (ccolor!=sc.c_line) {
								ccolor=sc.c_line;
								pdf+=" "+ToReal(((decimal)ccolor.R)/255.0m,2);
								pdf+=" "+ToReal(((decimal)ccolor.G)/255.0m,2);
								pdf+=" "+ToReal(((decimal)ccolor.B)/255.0m,2);
								pdf+=" RG";
							}
							x1=sc.a.X*72/1440;
							y1=ysize-sc.a.Y*72/1440;
							x2=sc.b.X*72/1440;
							y2=ysize-sc.b.Y*72/1440;
							w2=sc.wide*72/1440;
							if (w2<1) w2=1;
							pdf+=" "+ToReal(w2,1)+" w ";
							pdf+=x1.ToString()+" "+y1.ToString()+" m ";
							pdf+=x2.ToString()+" "+y2.ToString()+" l S\r\n";
						}
				
						if (cb is MyWord) {
							ss=(MyWord)cb;
							pdf+="BT\r\n";
							if (dcolor!=ss.c_text) {
								dcolor=ss.c_text;
								pdf+=" "+ToReal(((decimal)dcolor.R)/255.0m,2);
								pdf+=" "+ToReal(((decimal)dcolor.G)/255.0m,2);
								pdf+=" "+ToReal(((decimal)dcolor.B)/255.0m,2);
								pdf+=" rg";
							}
							if (ffnum!=ss.fnum) {
								ffnum=ss.fnum;
								tm=(MyFont)fonts[ffnum];
								fontsize=tm.size;
								if (tm.super || tm.sub) {
									// Superscript and subscript text is set at 60 percent, so size
									// 10 becomes 6.
									fontsize=(int)(((decimal)fontsize)*0.60m);
								}
								pdf+=" /F"+((int)std_list[ffnum]).ToString()+" "+ToReal(fontsize,2)+" Tf";
							}
							strx=ss.text;
							strx=strx.Replace("\\","\\\\");		// very important!
							// Backslashes are escaped before parentheses, otherwise the
							// backslashes added for ( and ) would be doubled.
							strx=strx.Replace("(","\\(");
							strx=strx.Replace(")","\\)");
							// Walks backwards so that swapping one char for an escape does not
							// shift the positions still to be visited.
							for(j=strx.Length;j>0;j--) {
								s1=strx[j-1];
								if (s1>127) {
									out1="";
									switch(s1) {
										// U+2022 is mapped to code 149, its place in
										// WinAnsiEncoding.
										case 8226: s1=149; break; // bullet
									}
									// Codes below 512 become three-digit octal escapes, so 233
									// gives \351; higher codes are replaced by nothing and
									// dropped.
									if (s1<512) {
										out1="\\"+ToOctal(s1).PadLeft(3,'0');
									}
									strx=strx.Substring(0,j-1)+out1+strx.Substring(j);
								}
							}
							x1=ss.pdraw.X*72/1440;
							// The baseline is taken as the top of the word minus fontsize-1
							// points; inside BT the text matrix starts from identity, so Td places
							// the text absolutely.
							y1=ysize-ss.pdraw.Y*72/1440-(fontsize-1);
							pdf+=" "+x1.ToString()+" "+y1.ToString()+" Td ("+strx+") Tj\r\n";
							pdf+="ET\r\n";
							tf=(MyFont)fonts[ffnum];
							// Underline: one point wide, two points below the baseline, as long as
							// the word's drawn width, stroked in the text colour.
							if (tf.under) {
								w4=x1;
								x5=y1-2;
								x6=x1+ss.sdraw.Width*72/1440;
								s2=y1-2;
								x7=1;		// line width
				
								if (ccolor!=ss.c_text) {
									ccolor=ss.c_text;
									pdf+=" "+ToReal(((decimal)ccolor.R)/255.0m,2);
									pdf+=" "+ToReal(((decimal)ccolor.G)/255.0m,2);
									pdf+=" "+ToReal(((decimal)ccolor.B)/255.0m,2);
									pdf+=" RG";
								}
								pdf+=" "+ToReal(x7,1)+" w ";
								pdf+=w4.ToString()+" "+x5.ToString()+" m ";
								pdf+=x6.ToString()+" "+s2.ToString()+" l S\r\n";
							}
						}
					}
				}
			}
		}

		objects.Add(L);
	n=objects.Count; L+=WriteString(f,n.ToString()+" 0 obj\r\n");
	// Length is the character count; WriteString writes one byte per character, so it equals the
	// byte count.
	L+=WriteString(f,"  << /Length "+pdf.Length.ToString()+" >>\r\n");
	L+=WriteString(f,"stream\r\n"+pdf+"\r\nendstream\r\n");
		L+=WriteString(f,"endobj\r\n");


		objects.Add(L);
	n=objects.Count; L+=WriteString(f,n.ToString()+" 0 obj\r\n<<\r\n");
	L+=WriteString(f,"  /Type /Page\r\n");
	L+=WriteString(f,"  /Parent "+start_page.ToString()+" 0 R\r\n");
	q=objects.Count-1;
	L+=WriteString(f,"  /Contents "+q.ToString()+" 0 R\r\n");
	// A page whose size differs from the default gets its own MediaBox.
	if (xsize!=m1 || ysize!=m2) {
		L+=WriteString(f,"  /MediaBox [ 0 0 "+xsize.ToString()+" "+ysize.ToString()+" ]\r\n");
	}
	L+=WriteString(f,">>\r\nendobj\r\n");
	}

	// zip records where the xref table starts, for startxref.
	zip=L;

	q=objects.Count;
	// Entry 0 heads the free list; each other entry is a 10-digit offset on a fixed 20-byte line,
	// in object number order.
	L+=WriteString(f,"xref\r\n0 "+(q+1).ToString()+"\r\n0000000000 65535 f\r\n");
	for(i=0;i<q;i++) {
		L+=WriteString(f,((int)objects[i]).ToString().PadLeft(10,'0')+" 00000 n\r\n");
	}
	L+=WriteString(f,"trailer\r\n<<\r\n");
	L+=WriteString(f,"  /Size "+(q+1).ToString()+"\r\n");
	L+=WriteString(f,"  /Info "+ized.ToString()+" 0 R\r\n");
	L+=WriteString(f,"  /Root "+start_cat.ToString()+" 0 R\r\n");
	L+=WriteString(f,">>\r\nstartxref\r\n"+zip.ToString()+"\r\n");
	L+=WriteString(f,"%%EOF\r\n");
	f.Close();
}
/// <summary>
/// Formats with InvariantCulture, no group separators and p decimals, so 3 with p=1 gives 3.0 and
/// 2000 gives 2000.0 rather than 2,000.0.
/// </summary>
private string ToReal(int n,int p) {
    System.Globalization.NumberFormatInfo f=(System.Globalization.NumberFormatInfo)System.Globalization.CultureInfo.InvariantCulture.NumberFormat.Clone();
    f.NumberGroupSizes=new int[0];
    f.NumberDecimalDigits=p;
    return n.ToString("N",f);
}
/// <summary>
/// Decimal form of the same formatting; 51/255 with p=2 gives 0.20.
/// </summary>
private string ToReal(decimal n,int p) {
    System.Globalization.NumberFormatInfo f=(System.Globalization.NumberFormatInfo)System.Globalization.CultureInfo.InvariantCulture.NumberFormat.Clone();
    f.NumberGroupSizes=new int[0];
    f.NumberDecimalDigits=p;
    return n.ToString("N",f);
}
/// <summary>
/// Builds base-8 digits, most significant first; 149 gives 225, while zero and negative input give
/// 0.
/// </summary>
private string ToOctal(int n) {
	string s="";
	while(n>0) {
		s=(n%8).ToString()+s;
		n/=8;
	}
	if (s.Length==0) {
		s="0";
	}
	return s;
}
/// <summary>
/// Writes each char as its low 8 bits and returns the count, which callers add to the running
/// offset L; an empty string writes nothing and returns 0.
/// </summary>
private int WriteString(FileStream f,string t) {
    int n=t.Length;
    int i;
    if (n>0) {
        byte[] b=new byte[n];
        for(i=0;i<n;i++) {
            b[i]=(byte)t[i];
        }
        f.Write(b,0,n);
    }
    return n;
}
}
}
