/*
 * Finds form definition files on disk by name and optional version, searching each folder's
 * subfolders depth-first. It also provides a fixed dialog that lists forms in a drop-down and
 * reports the chosen one, and a control that paints a gradient shadow offset from another control.
 * The rest reads and writes values in form XML through paths separated by '|'. In those paths the
 * leading names walk nested Form elements, the next-to-last name picks a Data element, and the
 * last names an attribute or "Content", meaning the first text node. The typed getters and SetData
 * pass through GetString and SetString, with MyConvert doing the conversion.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using Library;

namespace Library
{
	/// <summary>Class for searching for .NETIForms files in a directory tree.</summary>
	public class FormLib
	{
		/// <summary>Search a list of directories for a .NETIForms file.</summary>
		public static string GetFile( ArrayList paths, string name, string ver )
		{
			// Directories are tried in list order and the first hit wins, so earlier entries take
			// priority. An empty list, or no match anywhere, returns an empty string. Every item
			// must be a string or the cast throws.
			string path = string.Empty;
			int num = paths.Count;
			for ( int i = 0; i < num; i ++ )
			{
				path = GetFile( ( string )paths[ i ], name, ver );
				if ( path.Length > 0 )
					break;
			}
			return path;
		}
		// --------------------------------------------------------------------
		//
		/// <summary>Search a directory tree for a .NETIForms file.</summary>
		/// <remarks>
		/// Will search directories for a file named <i>name</i>!<i>ver</i>.NETIForms
		/// first, then for <i>name</i>.NETIForms.  If a version string is given,
		/// the plain file is only accepted when its header holds that version.
		/// If no version string is given, the first file that matches
		/// <i>name</i> is returned, if any exist.
		/// </remarks>
		public static string GetFile( string path, string name, string ver )
		{
			string ans = string.Empty;
			// The versioned name is tried first, in this directory only: for example name "Tax"
			// and ver "2" looks for "Tax!2.NETIForms".
			if ( ver.Length > 0 )
			{
				string[] files = Directory.GetFiles( path, name + "!" + ver + ".NETIForms" );
				if ( files.Length > 0 )
					ans = files[ 0 ];
			}
			if ( ans.Length == 0 )
			{
				// Falls back to the plain name; when a version was requested, the file's header
				// must confirm it before it is accepted.
				string[] files = Directory.GetFiles( path, name + ".NETIForms" );
				if ( files.Length > 0 )
				{
					ans = files[ 0 ];
					if ( ver.Length > 0 )
					{
						// When the byte read after Head.Test is not above 0x08, no version string
						// is read and the file counts as version "1".
						string actual = "1";
						FileStream fs;
						fs = new FileStream( ans, FileMode.Open, FileAccess.Read );
						try
						{
						IFormsHead Head = new IFormsHead();
						Head.Test( fs );
						UTF8Encoding UTF8 = new UTF8Encoding();
						if ( ByteStream.GetByte( fs ) > 0x08 )
						{
							// The stored version is a 16-bit length followed by that many UTF-8
							// bytes.
							int len = ByteStream.GetInt16( fs );
							byte[] b8 = new byte[ len ];
							fs.Read( b8, 0, len );
							actual = UTF8.GetString( b8, 0, len );
						}
						}
						finally
						{
							fs.Close();
						}
						// The comparison ignores case, so "V2" matches "v2"; on a mismatch the
						// file is dropped and the search goes on into subdirectories.
						if ( string.Compare( actual, ver, true ) != 0 )
							ans = string.Empty;
					}
				}
			}
			if ( ans.Length == 0 )
			{
				// Depth-first: each subdirectory, including all of its own subfolders, is searched
				// fully before the next one, and the first match ends the search.
				string[] dirs = Directory.GetDirectories( path, "*.*" );
				foreach ( string dir in dirs )
				{
					ans = FormLib.GetFile( dir + Path.DirectorySeparatorChar, name, ver );
					if ( ans.Length > 0 )
						break;
				}
			}
			return ans;
		}
	};

	/// <summary>Class to select a form within a .NETIForms IForms file.</summary>
	public class FormSelectForm : Form
	{
		/// <summary>
		/// Key under which Init loads and saves this dialog's stored settings.
		/// </summary>
		string IName;
		/// <summary>Reference to initialization object.</summary>
		public InitFile Init;
		Sizer TheSizer;
		float FontScale;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ComboBox DropForm;
		private System.Windows.Forms.Label LabelForm;
		private System.Windows.Forms.Button PushCancel;
		private System.Windows.Forms.Button PushOK;

		/// <summary>Constructor designed to be operated by parent object.</summary>
		public FormSelectForm( XmlElement e )
		{
			InitializeComponent();
			//Localization
			LangManager.PushControl( e, this );
		}
		/// <summary>Constructor designed for standalone use.</summary>
		public FormSelectForm( float font_scale, ArrayList form_list )
		{
			InitializeComponent();
			IName = "FormSelectForm.Init";
			Init = new InitFile();
			TheSizer = new Sizer( this );
			FontScale = font_scale;
			DropForm.Items.Clear();
			// An empty list disables the drop-down and leaves nothing selected, so SelectedIndex
			// gives -1 and SelectedItem gives null; otherwise the first entry is preselected.
			int num = form_list.Count;
			if ( num == 0 )
				DropForm.Enabled = false;
			else
			{
				DropForm.Enabled = true;
				for ( int i = 0; i < num; i ++ )
					DropForm.Items.Add( form_list[ i ] );
				DropForm.SelectedIndex = 0;
			}
		}

		/// <summary>Get selected form ordinal.</summary>
		public int SelectedIndex
		{
			get { return DropForm.SelectedIndex; }
		}
		/// <summary>Get selected FormItem, or NULL if none.</summary>
		public FormItem SelectedItem
		{
			get
			{
				FormItem ans = null;
				// The cast expects form_list items to be FormItem; any other item type throws
				// InvalidCastException here.
				if ( DropForm.SelectedItem != null )
					ans = ( FormItem )DropForm.SelectedItem;
				return ans;
			}
		}

		/// <summary>
		/// Sizing by FontScale runs first, then Init restores the settings stored under IName; both
		/// use objects that only the standalone constructor creates.
		/// </summary>
		private void FormSelectForm_Load( object sender, EventArgs e )
		{
			// Need to do this early, but it doesn't work in constructor...
			TheSizer.Update( FontScale );
			TheSizer.FormSize( FontScale );
			// Load previous stored settings from init file
			Init.FileLoad( IName );
			Init.FormLoad( this );
		}

		/// <summary>
		/// Settings are written only when the close goes ahead, so a cancelled close stores
		/// nothing.
		/// </summary>
		private void FormSelectForm_FormClosing( object sender, FormClosingEventArgs e )
		{
			// Store values to init file
			if ( !e.Cancel )
			{
				Init.FormSave( this );
				Init.FileSave( IName );
			}
		}

		/// <summary>Clean up any resources being used.</summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing && ( components != null ) )
				components.Dispose();
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.DropForm = new System.Windows.Forms.ComboBox();
			this.LabelForm = new System.Windows.Forms.Label();
			this.PushCancel = new System.Windows.Forms.Button();
			this.PushOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			// DropForm
			//
			this.DropForm.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.DropForm.FormattingEnabled = true;
			this.DropForm.Location = new System.Drawing.Point( 76, 12 );
			this.DropForm.Name = "DropForm";
			this.DropForm.Size = new System.Drawing.Size( 248, 21 );
			this.DropForm.TabIndex = 1;
			//
			// LabelForm
			//
			this.LabelForm.Location = new System.Drawing.Point( 8, 16 );
			this.LabelForm.Name = "LabelForm";
			this.LabelForm.Size = new System.Drawing.Size( 68, 16 );
			this.LabelForm.TabIndex = 0;
			this.LabelForm.Text = "Form";
			//
			// PushCancel
			//
			this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.PushCancel.Location = new System.Drawing.Point( 168, 48 );
			this.PushCancel.Name = "PushCancel";
			this.PushCancel.Size = new System.Drawing.Size( 75, 23 );
			this.PushCancel.TabIndex = 3;
			this.PushCancel.Text = "Cancel";
			this.PushCancel.UseVisualStyleBackColor = true;
			//
			// PushOK
			//
			this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PushOK.Location = new System.Drawing.Point( 88, 48 );
			this.PushOK.Name = "PushOK";
			this.PushOK.Size = new System.Drawing.Size( 75, 23 );
			this.PushOK.TabIndex = 2;
			this.PushOK.Text = "OK";
			this.PushOK.UseVisualStyleBackColor = true;
			//
			// FormSelectForm
			//
			this.AcceptButton = this.PushOK;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.CancelButton = this.PushCancel;
			this.ClientSize = new System.Drawing.Size( 334, 76 );
			this.ControlBox = false;
			this.Controls.Add( this.DropForm );
			this.Controls.Add( this.LabelForm );
			this.Controls.Add( this.PushCancel );
			this.Controls.Add( this.PushOK );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormSelectForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Select a Form";
			this.Load += new System.EventHandler( this.FormSelectForm_Load );
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler( this.FormSelectForm_FormClosing );
			this.ResumeLayout( false );
		}
	}

	/// <summary>Simple control to create a drop shadow around another control.</summary>
	public class CtrlShadow : Control
	{
		/// <summary>
		/// Distance in pixels that the shadow is shifted right and down from its target.
		/// </summary>
		private int the_offset;

		public CtrlShadow()
		{
			the_offset = 6;
			TabStop = false;
			// Disabled and kept out of the tab order so the shadow never takes focus or input.
			Enabled = false;
			Paint += new PaintEventHandler( Shadow_Paint );
		}

		public int TheOffset
		{
			get { return the_offset; }
		}

		public void ShadowTo( System.Windows.Forms.Control i )
		{
			// The shadow copies the target's size and shifts its location: a control at (10,20)
			// sized 100x30 gives bounds (16,26,100,30). Location is in parent coordinates, so the
			// shadow must share the target's parent.
			Point p = i.Location;
			Size s = i.Size;
			p.Offset( the_offset, the_offset );
			SetBounds( p.X, p.Y, s.Width, s.Height );
		}

		/// <summary>
		/// Left empty because Shadow_Paint covers the whole client area.
		/// </summary>
		protected override void OnPaintBackground( PaintEventArgs pevent )
		{
			// Do nothing!
		}

		private void Shadow_Paint( object sender, PaintEventArgs e )
		{
			Size csize = this.ClientSize;
			int w = csize.Width;
			int h = csize.Height;
			// The gradient is drawn into an offscreen bitmap and then copied in one step, running
			// ForwardDiagonal from light grey at top-left to darker grey at bottom-right.
			Bitmap ib = new Bitmap( w, h );
			Graphics ig = Graphics.FromImage( ib );
			Color c1 = Color.FromArgb( 192, 192, 192 );
			Color c2 = Color.FromArgb(  96,  96,  96 );
			Brush br = new System.Drawing.Drawing2D.LinearGradientBrush( new Rectangle( 0, 0, w, h ),
				c1, c2, System.Drawing.Drawing2D.LinearGradientMode.ForwardDiagonal );
			ig.FillRectangle( br, 0, 0, w, h );
			br.Dispose();
			ig.Dispose();
			e.Graphics.DrawImage( ib, 0, 0 );
			ib.Dispose();
		}
	}

	/// <summary>Class to manipulate an .NETIForms IForms XML document.</summary>
	public class IFormsDoc
	{
			/// <summary>Clear all content from an XmlElement.</summary>
			public static void DumpContent( XmlElement e )
			{
				// Walks the children from last to first so that removing a text node does not
				// shift indexes still to be visited. Text nodes are removed and child elements are
				// cleared recursively, while the elements themselves and all attributes stay.
				int num = e.ChildNodes.Count;
				for ( int i = num; i > 0; i -- )
				{
					int index = i - 1;
					XmlNode n = e.ChildNodes[ index ];
					if ( n.NodeType == XmlNodeType.Text )
						e.RemoveChild( n );
					else if ( n.NodeType == XmlNodeType.Element )
						DumpContent( ( XmlElement )n );
				}
			}
		/// <summary>Locate a form by path.</summary>
		/// <returns>Found XmlElement or NULL if not found.</returns>
		public static XmlElement GetForm( XmlDocument d, string path )
		{
			XmlElement ans = d.DocumentElement;
			if ( ans == null )
				throw new Exception( "Invalid document" );
			// A blank path throws, and so does a blank segment, as in "A||B".
			if ( path.Trim().Length == 0 )
				throw new Exception( "Invalid path" );
			// Each name descends one level through Form children: "Main|Page2" returns the Form
			// named Page2 inside the Form named Main. Names match case-insensitively and the first
			// match wins.
			string[] names = path.Split( new char[] { '|' } );
			int num = names.Length;
			for ( int ctr = 0; ctr < num; ctr ++ )
			{
				string cname = names[ ctr ].Trim();
				if ( cname.Length == 0 )
					throw new Exception( "Invalid name in path \"" + path + "\"" );
				// Final name is at "Form" branch level
				string itype = "Form";
				XmlElement anew = null;
				foreach ( XmlNode tn in ans.ChildNodes )
				{
					if ( tn.NodeType == XmlNodeType.Element )
					{
						XmlElement te = ( XmlElement )tn;
						if ( string.Compare( te.Name, itype, true ) == 0 )
						{
							// Name of this item must match search string
							if ( te.HasAttribute( "Name" ) )
							{
								if ( string.Compare( te.GetAttribute( "Name" ), cname, true ) == 0 )
								{
									anew = te;
									break;
								}
							}
						}
					}
				}
				ans = anew;
				// A level with no match ends the walk, and null is returned.
				if ( ans == null )
					break;
			}
			return ans;
		}
		/// <summary>Retrieve a string from the document.</summary>
		public static string GetString( XmlDocument d, string path )
		{
			string ans = string.Empty;
			if ( path.Length > 0 )
			{
				// "Main|Total|Value" finds Form Main, then its Data Total, then returns its Value
				// attribute. A one-name path reads an attribute of the root, and "Total|Value"
				// reads Data Total directly under the root. A missing attribute gives an empty
				// string rather than an exception.
				string[] names = path.Split( new char[] { '|' } );
				XmlElement at = d.DocumentElement;
				if ( at == null )
					throw new Exception( "Invalid document" );
				int num = names.Length;
				for ( int ctr = 0; ctr < num; ctr ++ )
				{
					string cname = names[ ctr ].Trim();
					if ( cname.Length > 0 )
					{
						// We are in a container mode
						if ( ctr == num - 1 )
						{
							// Last one is an attribute or content string
							// An invalid last name will just get ignored...
							if ( string.Compare( cname, "Content", true ) == 0 )
							{
								// Only the first text node is read; CDATA and later text nodes are
								// ignored, and with no text node the result stays empty.
								XmlNodeList tns = at.ChildNodes;
								foreach ( XmlNode tn in tns )
								{
									if ( tn.NodeType == XmlNodeType.Text )
									{
										ans = tn.Value;
										break;
									}
								}
							}
							else
							{
								// Validate content
								if ( at.HasAttribute( cname ) )
									ans = at.GetAttribute( cname );
								else
									break;
							}
						}
						else
						{
							// Locate a form or data item node
							string itype = "Form";
							if ( ctr == num - 2 )
								itype = "Data";
							XmlElement anew = null;
							foreach ( XmlNode tn in at.ChildNodes )
							{
								if ( tn.NodeType == XmlNodeType.Element )
								{
									XmlElement te = ( XmlElement )tn;
									if ( string.Compare( te.Name, itype, true ) == 0 )
									{
										// Name of this item must match search string
										if ( te.HasAttribute( "Name" ) )
										{
											if ( string.Compare( te.GetAttribute( "Name" ), cname, true ) == 0 )
											{
												anew = te;
												break;
											}
										}
									}
								}
							}
							// A level that cannot be resolved ends the walk and returns an empty
							// string, not an error.
							if ( anew == null )
								break;
							at = anew;
						}
					}
					else
						throw new Exception( "Invalid name in path \"" + path + "\"" );
				}
			}
			else
				throw new Exception( "Invalid path" );
			return ans;
		}
		/// <summary>Retrieve a Boolean from the document.</summary>
		public static bool GetBoolean( XmlDocument d, string path )
		{
			return MyConvert.ToBoolean( IFormsDoc.GetString( d, path ) );
		}
		/// <summary>Retrieve an integer from the document.</summary>
		public static int GetInt32( XmlDocument d, string path )
		{
			return MyConvert.ToInt32( IFormsDoc.GetString( d, path ) );
		}
		/// <summary>Retrieve a decimal number from the document.</summary>
		public static decimal GetDecimal( XmlDocument d, string path )
		{
			return MyConvert.ToDecimal( IFormsDoc.GetString( d, path ) );
		}
		/// <summary>Retrieve a date/time value from the document.</summary>
		public static DateTime GetDateTime( XmlDocument d, string path )
		{
			return MyConvert.ToDateTime( IFormsDoc.GetString( d, path ) );
		}
		/// <summary>Retrieve an embedded image from the document.</summary>
		/// <returns>Bitmap object, or NULL if not found.</returns>
		public static Bitmap GetBitmap( XmlDocument d, string path )
		{
			Bitmap ans = null;
			string dat = IFormsDoc.GetString( d, path );
			if ( dat.Length > 0 )
			{
				// The content is base64, and invalid text throws FormatException before any file
				// exists. The bytes go to a temporary file so Picture.SafeLoad can load them by
				// name. A load failure is swallowed and gives null, and the temporary file is
				// deleted either way.
				byte[] b = Convert.FromBase64String( dat );
				int bs = b.Length;
				string temp = Path.GetTempFileName();
				FileStream fs;
				fs = new FileStream( temp, FileMode.Create, FileAccess.Write );
				fs.Write( b, 0, bs );
				fs.Close();
				try
				{
					ans = Picture.SafeLoad( temp );
				}
				catch {}
				System.IO.File.Delete( temp );
			}
			return ans;
		}
		/// <summary>Set a string value to document space.</summary>
		public static void SetString( XmlDocument d, string path, string data )
		{
			// Follows the same path rules as GetString but strictly: a missing Form or Data level,
			// or a missing attribute, throws naming the part. Nothing is ever created, and
			// "Content" with no text node changes nothing.
			if ( path.Length > 0 )
			{
				string[] names = path.Split( new char[] { '|' } );
				XmlElement at = d.DocumentElement;
				if ( at == null )
					throw new Exception( "Invalid document" );
				int num = names.Length;
				for ( int ctr = 0; ctr < num; ctr ++ )
				{
					string cname = names[ ctr ].Trim();
					if ( cname.Length > 0 )
					{
						// We are in a container mode
						if ( ctr == num - 1 )
						{
							// Last one is an attribute or content string
							if ( string.Compare( cname, "Content", true ) == 0 )
							{
								XmlNodeList tns = at.ChildNodes;
								foreach ( XmlNode tn in tns )
								{
									if ( tn.NodeType == XmlNodeType.Text )
									{
										tn.Value = data;
										break;
									}
								}
							}
							else
							{
								// Validate the name
								if ( at.HasAttribute( cname ) )
									at.SetAttribute( cname, data );
								else
									throw new Exception( "Name \"" + cname + "\" not found in path \"" + path + "\"" );
							}
						}
						else
						{
							// Locate a form or data item node
							string itype = "Form";
							if ( ctr == num - 2 )
								itype = "Data";
							XmlElement anew = null;
							foreach ( XmlNode tn in at.ChildNodes )
							{
								if ( tn.NodeType == XmlNodeType.Element )
								{
									XmlElement te = ( XmlElement )tn;
									if ( string.Compare( te.Name, itype, true ) == 0 )
									{
										// Name of this item must match search string
										if ( te.HasAttribute( "Name" ) )
										{
											if ( string.Compare( te.GetAttribute( "Name" ), cname, true ) == 0 )
											{
												anew = te;
												break;
											}
										}
									}
								}
							}
							if ( anew == null )
								throw new Exception( "Name \"" + cname + "\" not found in path \"" + path + "\"" );
							at = anew;
						}
					}
					else
						throw new Exception( "Invalid name in path \"" + path + "\"" );
				}
			}
			else
				throw new Exception( "Invalid path" );
		}
		/// <summary>Set a data value (convert to string) to document space.</summary>
		public static void SetData( XmlDocument d, string path, object data )
		{
			// The value is formatted by MyConvert.ToString, then written under SetString's rules,
			// so the target attribute must already exist.
			SetString( d, path, MyConvert.ToString( data ) );
		}
	}
}
