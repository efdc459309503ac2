/*
 * Loads drawing content into a Canvas from a byte array, a file or another Canvas, either
 * replacing what is there or appending it after the existing pages. DataIn saves the bytes to a
 * temporary file and passes it to FileIn, which reads a header and then type-tagged records until
 * a zero byte. Record page numbers are shifted by the page total taken at the start, and font
 * indices are mapped through a local list of LoadFont results. Import does the same page and font
 * remapping from a live Canvas, cloning each item. Every added item marks its page through Dirty.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Text;
using Library;

namespace Library
{
	public partial class Canvas
	{
		#region Read

		public void DataIn( byte[] data )
		{
			DataIn( data, false );
		}
		public void DataIn( byte[] data, bool append )
		{
			// The bytes go through a temporary file; the finally block deletes it even when FileIn
			// throws.
			string file = Path.GetTempFileName();

			try
			{
				RawFile.Write( file, data );
				FileIn( file, append );
			}
			finally
			{
				File.Delete( file );
			}
		}
		public void FileIn( string fname )
		{
			FileIn( fname, false );
		}
		/// <summary>
		/// Rejects a negative length, or one longer than the bytes left, before allocating. For
		/// example, with a 100-byte stream at position 90, a length of 20 throws.
		/// </summary>
		private static byte[] ReadBlock( FileStream stream, int len, string fname )
		{
			if( len < 0 || len > stream.Length - stream.Position )
			{
				throw new Exception( "Library.Canvas - Invalid record length in file \"" + fname + "\"" );
			}

			byte[] data = new byte[ len ];
			stream.Read( data, 0, len );

			return data;
		}
		public void FileIn( string fname, bool append )
		{
			// When replacing, the canvas is reset up front; a later paper record may reset it
			// again with its sizes.
			if( !append )
			{
				Reset( device.name );
			}

			if( File.Exists( fname ) )
			{
				// The 1x1 bitmap only supplies a Graphics for TextSize measurements; all three
				// resources are released in the finally block.
				Bitmap bitmap = new Bitmap( 1, 1 );
				Graphics graphics = Graphics.FromImage( bitmap );
				UTF8Encoding code = new UTF8Encoding();
				FileStream stream = new FileStream( fname, FileMode.Open, FileAccess.Read );
				try
				{

				// Read file
				CanvasHead head = new CanvasHead();
				FileHead file = new FileHead( head );

				// The header is read and tested before any record; its version numbers pick the
				// 1.0 defaults used below.
				file.Read( stream );
				head.Test( file );

				// Page numbers in records start at 1 and are added to this offset; with 3 pages
				// already present, record page 1 becomes page 4.
				int poffset = state.page.total;
				// fonts maps a file font index, counted in font-record order, to the font number
				// LoadFont returned. views holds the contents index of each image read, for
				// version 1.0 references. total_views is the contents count before loading, the
				// base for newer references.
				ArrayList fonts = new ArrayList();
				ArrayList views = new ArrayList();
				int total_views = contents.Count;
				bool more = true;

				do
				{
					int width, height;
					byte type, b;
					int idx = -1;
					int len;
					byte[] data;
					string sdata;
					bool bold, under, italic, super, sub;

					// One type byte precedes every record; 0 ends the loop.
					byte rt = ByteStream.GetByte( stream );

					switch( rt )
					{
						// End
						case 0: more = false; break;

						// Paper
						case 255:

							width = ByteStream.GetInt32( stream );
							height = ByteStream.GetInt32( stream );

							// An appended file keeps the current paper size.
							if( !append )
							{
								Reset( device.name, width, height );
							}

						break;

						// Page
						case 254:

							// An Int16 count is followed by that many Int32 width and height
							// pairs, stored from page poffset+1 on.
							int page_num = ByteStream.GetInt16( stream );

							int w, h;

							for( int p = 0; p < page_num; p++ )
							{
								w = ByteStream.GetInt32( stream );
								h = ByteStream.GetInt32( stream );

								state.page.SetSize( poffset + p + 1, new Size( w, h ) );
							}

							// Version 1.0 default
							if( file.VerMajor == 1 && file.VerMinor == 0 )
							{
								for( int p = 0; p < page_num; p++ )
								{
									state.page.SetRender( poffset + p + 1, CanvasRenderMode.RenderByGroup );
								}
							}

						break;
						// Render-mode record: an Int16 count, then one byte per page cast to
						// CanvasRenderMode.
						case 253:

							b = 0;

							width = ByteStream.GetInt16( stream );

							for( int p = 0; p < width; p++ )
							{
								b = ByteStream.GetByte( stream );
								state.page.SetRender( poffset + p + 1, (CanvasRenderMode)b );
							}

						break;

						// Font
						case 1:

							// Font record: an Int16-length UTF-8 name, a size byte and a flag
							// byte. Bits 0x01, 0x02, 0x04, 0x10 and 0x20 give bold, underline,
							// italic, superscript and subscript; 0x05 means bold and italic.
							len = ByteStream.GetInt16( stream );

							data = new byte[ len ];
							stream.Read( data, 0, len );
							sdata = code.GetString( data, 0, len );

							width = (int)ByteStream.GetByte		( stream );
							b = (byte)ByteStream.GetByte( stream );

							bold = ( (b&0x01) == (int)0x01 );
							under = ( (b&0x02) == (int)0x02 );
							italic = ( (b&0x04) == (int)0x04 );
							super = ( (b&0x10) == (int)0x10 );
							sub = ( (b&0x20) == (int)0x20 );

							fonts.Add( LoadFont( sdata, width, bold, under, italic, super, sub ) );

						break;

						// Text
						case 2:

							// The font byte indexes the local fonts list, so its font record must
							// come earlier in the file. The drawn size is not stored; it is
							// measured with the mapped font at the paper's vertical ppi.
							MyWord word = new MyWord();

							word.page = poffset + ByteStream.GetInt16( stream );

							word.pdraw.X = (int)ByteStream.GetInt16( stream );
							word.pdraw.Y = (int)ByteStream.GetInt16( stream );

							word.fnum = (int)fonts[ ByteStream.GetByte( stream ) ];
							word.c_text = Color.FromArgb( ByteStream.GetInt32( stream ) );

							len = ByteStream.GetInt16( stream );
							data = new byte[ len ];
							stream.Read( data, 0, len );
							word.text = code.GetString( data, 0, len );
							word.sdraw = TextSize( word.text, (MyFont)this.fonts[word.fnum], this.device.paper.ppi.Height, graphics );

							// Dirty receives the page and whatever ColorTest returns for the
							// colour.
							Dirty( word.page, ColorTest( word.c_text ) );
							contents.Add( word );

						break;

						// Line
						case 3:

							MyLine line = new MyLine();

							line.page = poffset + ByteStream.GetInt16( stream );

							line.a.X = (int)ByteStream.GetInt16( stream );
							line.a.Y = (int)ByteStream.GetInt16( stream );
							line.b.X = (int)ByteStream.GetInt16( stream );
							line.b.Y = (int)ByteStream.GetInt16( stream );

							line.wide = (int)ByteStream.GetInt16( stream );
							line.c_line = Color.FromArgb( (int)ByteStream.GetInt32( stream ) );

							Dirty( line.page, ColorTest( line.c_line ) );
							contents.Add( line );

						break;

						// Poly
						case 4:

							MyPoly poly = new MyPoly();
							int points = 0;

							poly.page = poffset + ByteStream.GetInt16( stream );

							// An Int16 point count is followed by that many X and Y pairs.
							points = ByteStream.GetInt16( stream );
							poly.points = new Point[ points ];

							for( int p = 0; p < points; p++ )
							{
								poly.points[p].X = (int)ByteStream.GetInt16( stream );
								poly.points[p].Y = (int)ByteStream.GetInt16( stream );

							}

							poly.wide = ByteStream.GetInt16( stream );

							// Bit 1 enables the outline and bit 2 the fill; only enabled parts
							// mark the page.
							b = ByteStream.GetByte( stream );
							if( (b&1) == 1 ) poly.d_line = true;
							if( (b&2) == 2 ) poly.d_fill = true;

							poly.c_line = Color.FromArgb( ByteStream.GetInt32( stream ) );
							poly.c_fill = Color.FromArgb( ByteStream.GetInt32( stream ) );

							if( poly.d_line ) Dirty( poly.page, ColorTest( poly.c_line ) );
							if( poly.d_fill ) Dirty( poly.page, ColorTest( poly.c_fill ) );

							contents.Add( poly );
							break;

						// Image
						case 5:

							MyImage pic = new MyImage();

							pic.page = poffset + ByteStream.GetInt16( stream );

							pic.pdraw.X = (int)ByteStream.GetInt16( stream );
							pic.pdraw.Y = (int)ByteStream.GetInt16( stream );

							pic.sdraw.Width = (int)ByteStream.GetInt16( stream );
							pic.sdraw.Height = (int)ByteStream.GetInt16( stream );

							b = ByteStream.GetByte( stream );

							// Source byte 0 refers to an earlier image, 1 embeds the image data,
							// and any other value leaves both unset. In version 1.0 the index
							// counts images in this file; later it is relative to contents before
							// loading, so total_views 10 and index 2 give refer 12.
							switch( b )
							{
								case 0:

									idx = ByteStream.GetInt16( stream );

									// Version 1.0 default
									if( file.VerMajor == 1 && file.VerMinor == 0 )
									{
										pic.refer = (int)views[idx];
									}
									else
									{
										pic.refer = total_views + idx;
									}

								break;

								case 1:

									// The Int32 length is checked by ReadBlock, the data goes to a
									// temporary file for Picture.SafeLoad, and the file is then
									// deleted.
									int il = ByteStream.GetInt32( stream );

									data = ReadBlock( stream, il, fname );

									string tfile = Path.GetTempFileName();

									FileStream idata = new FileStream( tfile, FileMode.Create, FileAccess.Write );

									idata.Write( data, 0, il );
									idata.Close();

									pic.bshow = Picture.SafeLoad( tfile );
									File.Delete( tfile );

								break;
							}

							// Images mark their page with the fixed value 2, not a ColorTest
							// result.
							Dirty( pic.page, (int)2 );

							// The index is saved before adding so that later version 1.0 records
							// can refer to this image.
							views.Add( contents.Count );

							contents.Add( pic );

							break;

						// SigCap
						case 6:

							// Signature record: rectangle, name, system and certify flags, ink
							// colour, signed flag, and an Int32 image length, where zero or less
							// means no image. The name then gets underscores appended until no
							// existing SigCap has it, so duplicates are renamed here, while Import
							// throws on them. These go into sigcaps, not contents.
							MySigCap cap = new MySigCap();

							cap.page = poffset + ByteStream.GetInt16( stream );

							cap.pdraw.X = (int)ByteStream.GetInt16( stream );
							cap.pdraw.Y = (int)ByteStream.GetInt16( stream );

							cap.sdraw.Width = (int)ByteStream.GetInt16( stream );
							cap.sdraw.Height = (int)ByteStream.GetInt16( stream );

							len = ByteStream.GetInt16( stream );
							data = new byte[ len ];
							stream.Read( data, 0, len );
							cap.name = code.GetString( data, 0, len );

							cap.system = ByteStream.GetBoolean( stream );
							cap.certify = ByteStream.GetBoolean( stream );
							cap.c_ink = Color.FromArgb( ByteStream.GetInt32( stream ) );

							cap.signed = ByteStream.GetBoolean( stream );

							len = ByteStream.GetInt32( stream );

							if( len > (int)0 )
							{
								data = ReadBlock( stream, len, fname );

								string tfile = Path.GetTempFileName();

								FileStream idata = new FileStream( tfile, FileMode.Create, FileAccess.Write );

								idata.Write( data, 0, len );
								idata.Close();

								cap.bshow = Picture.SafeLoad( tfile );
								File.Delete( tfile );

							}

							while( FindSigCap( cap.name ) != null ) cap.name += "_";

							Dirty( cap.page, ColorTest( cap.c_ink ) );
							sigcaps.Add( cap );

							break;

						// SigDate
						case 7:

							// Date record: link, name and format strings, a DateTime, a font index
							// and a colour. Its size is measured from date.text, and its name is
							// made unique with underscores like SigCap names.
							MySigDate date = new MySigDate();

							date.page = poffset + ByteStream.GetInt16( stream );

							date.pdraw.X = (int)ByteStream.GetInt16( stream );
							date.pdraw.Y = (int)ByteStream.GetInt16( stream );

							len = ByteStream.GetInt16( stream );
							data = new byte[ len ];
							stream.Read( data, 0, len );
							date.link = code.GetString( data, 0, len );

							len = ByteStream.GetInt16( stream );
							data = new byte[ len ];
							stream.Read( data, 0, len );
							date.name = code.GetString( data, 0, len );

							len = ByteStream.GetInt16( stream );
							data = new byte[ len ];
							stream.Read( data, 0, len );
							date.format = code.GetString( data, 0, len );

							date.dshow = ByteStream.GetDateTime( stream );

							date.fnum = (int)fonts[ ByteStream.GetByte( stream ) ];
							date.c_text = Color.FromArgb( ByteStream.GetInt32( stream ) );

							date.sdraw = TextSize( date.text, (MyFont)this.fonts[date.fnum], this.device.paper.ppi.Height, graphics );

							while( FindSigDate( date.name ) != null ) date.name += "_";

							Dirty( date.page, ColorTest( date.c_text ) );
							sigdates.Add( date );

						break;

						// Unknown
						default:
							// Records loaded before this point stay in the canvas; the finally
							// block still closes the stream.
							throw new Exception( "Library.Canvas - Unknown record type in file \"" + fname + "\"" );
					}

				} while( more );
				}
				finally
				{
					stream.Close();
					graphics.Dispose();
					bitmap.Dispose();
				}
			}
			else
			{
				// When not appending, the canvas was already reset before this check.
				throw new Exception( "Library.Canvas - File \"" + fname + "\" not found" );
			}
		}
		public void Import( Canvas canvas )
		{
			Import( canvas, false );
		}
		/// <summary>
		/// A replace takes the source canvas's page size. coffset is the contents count before
		/// import and rebases image references.
		/// </summary>
		public void Import( Canvas canvas, bool append )
		{
			if( !append )
			{
				Reset( device.name, canvas.PageSizeWidth, canvas.PageSizeHeight );
			}

			// Offset
			int poffset = state.page.total;

			ArrayList fonts = new ArrayList();
			int coffset = this.contents.Count;

			int child = canvas.state.page.total;

			// Source pages 1..n get the same size and render mode at poffset+1..poffset+n.
			for( int p = 0; p < child; p++ )
			{
				state.page.SetSize( poffset + p + 1, canvas.state.page.GetSize( p + 1 ) );
				state.page.SetRender( poffset + p + 1, canvas.state.page.GetRender( p + 1 ) );
			}

			child = canvas.fonts.Count;

			// Each source font is loaded here, so fonts[f] gives the local number for source font
			// f.
			for( int f = 0; f < child; f++ )
			{
				MyFont item = (MyFont)canvas.fonts[ f ];

				fonts.Add( LoadFont( item.name, item.size, item.bold, item.under, item.italic, item.super, item.sub ) );
			}

			child = canvas.contents.Count;

			for( int i = 0; i < child; i++ )
			{
				MyContent item = (MyContent)canvas.contents[ i ];

				// Words
				if( item is MyWord )
				{
					// Items are cloned and moved by poffset, and text gets its font renumbered.
					MyWord me = ( (MyWord)item ).Clone();

					me.page += poffset;
					me.fnum = (int)fonts[ me.fnum ];

					Dirty( me.page, ColorTest( me.c_text ) );
					contents.Add( me );
				}

				// Lines
				if( item is MyLine )
				{
					MyLine me = ( (MyLine)item ).Clone();

					me.page += poffset;

					Dirty( me.page, ColorTest( me.c_line ) );
					contents.Add( me );
				}

				// Polys
				if( item is MyPoly )
				{
					MyPoly me = ( (MyPoly)item ).Clone();

					me.page += poffset;

					if( me.d_line ) Dirty( me.page, ColorTest( me.c_line ) );
					if( me.d_fill ) Dirty( me.page, ColorTest( me.c_fill ) );

					contents.Add( me );
				}

				// Pictures
				if( item is MyImage )
				{
					MyImage me = ( (MyImage)item ).Clone();
					
					me.page += poffset;

					// A source reference plus coffset is its position among the appended items. If
					// that image itself refers on, its target is used instead: with coffset 5 and
					// refer 2, index 7, and if item 7 refers to 4, refer becomes 4.
					if( me.refer != -1 )
					{
						int index = me.refer + coffset;
						MyImage temp = (MyImage)contents[ index ];

						if( temp.refer != -1 ) index = temp.refer;
						
						me.refer = index;
					}
					else
					{
						// An image with a non-zero crc is matched against images present before
						// the import. On the first match it becomes a reference to that image and
						// drops its own bitmap, crc and cache flag.
						if( me.crc != 0 )
						{
							for( int c = 0; c < coffset; c++ )
							{
								MyContent cont = (MyContent)contents[ c ];

								if( cont is MyImage )
								{
									MyImage show = (MyImage)cont;

									if( show.crc == me.crc )
									{
										me.refer = c;
										me.crc = 0;
										me.cache = false;
										me.bshow = null;
										break;
									}
								}
							}
						}
					}

					Dirty( me.page, (int)2 );
					contents.Add( me );

				}
			}

			// A duplicate name throws, with everything added before it left in place.
			child = canvas.sigcaps.Count;

			// Check for duplicate SigCap names
			for( int i = 0; i < child; i++ )
			{
				MySigCap cap = ( (MySigCap)canvas.sigcaps[ i ] ).Clone();

				cap.page += poffset;

				if( FindSigCap( cap.name ) != null ) throw new Exception( "Library.Canvas.Import [SigCap] - Duplicate name \"" + cap.name + "\"" );

				Dirty( cap.page, ColorTest( cap.c_ink ) );
				sigcaps.Add( cap );
			}

			child = canvas.sigdates.Count;

			// Check for duplicate SigDate names
			for( int i = 0; i < child; i++ )
			{
				MySigDate date = ( (MySigDate)canvas.sigdates[ i ] ).Clone();

				date.page += poffset;
				// Dates use the same font mapping as text.
				date.fnum = (int)fonts[ date.fnum ];

				if( FindSigDate( date.name ) != null ) throw new Exception( "Library.Canvas.Import [SigDate] - Duplicate name \"" + date.name + "\"" );

				Dirty( date.page, ColorTest( date.c_text ) );
				sigdates.Add( date );
			}
		}

		#endregion

		#region Write

		#endregion
	}
}
