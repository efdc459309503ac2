using System;
using System.Collections;

using System.Drawing;
using System.Drawing.Printing;

using System.IO;
using System.Text;

using System.Security.Cryptography;


namespace Library
{
   /// <summary>
   /// Canvas class from previous versions upgraded and enhanced.
   /// </summary>
   public partial class Canvas
   {
      // *************************************************************************************
      // Support for drawing methods.
      // *************************************************************************************

      /// <summary>
      /// Appends a word to the current line.
      /// </summary>
      /// <param name="gtest">Graphics context for cursor positioning.</param>
      /// <param name="text">Text string to draw.</param>
      /// <param name="fnum">Font number to use.</param>
      /// <param name="join">Don't space words.</param>
      /// <param name="r">Reference tag for word.</param>
      private void WordAppend(string text,bool join,int fnum,Graphics gtest,string r)
      {
         string wtext=text.Replace('_',' ');
         MyFont font=(MyFont)fonts[fnum];
         
         Size vsize=TextSize(wtext,font,device.paper.ppi.Height,gtest);
         Rectangle area=state.GetArea(state.page.number,state.column.number);
         
         bool found=true; // Append new word or add to existing chain...
         
         if(state.chain.length==0)
         {
            // *** First word - start cursor at canvas area...
            
            if(state.cursor.pdraw.X<area.Left)
            {
               state.cursor.pdraw.X=area.Left;
            }
            if(state.cursor.pdraw.X>area.Right)
            {
               int feed=state.font.size;
               NextParagraph(feed);
            }
            else
            {
               if(state.cursor.pdraw.Y<state.margin.top)
               {
                  state.cursor.pdraw.Y=state.margin.top;
               }
               if(state.cursor.pdraw.Y>area.Height-state.margin.bottom)
               {
                  NextColumn();
               }
            }
         }
         else
         {
            // *** Have other words, so keep in line or do justification...
         
            bool next=false;
            
            MyWord last=state.chain[state.chain.length-1];
            
            // Follow modern rules of punctuation spacing...
            int spaces;
            if(join)
            {
               spaces=0;
            }
            else
            {
               if(wtext==","||wtext=="."||wtext=="!"||wtext=="?"||wtext==":"||wtext==";")
               {
                  spaces=0;
               }
               else
               {
                  switch(last.text[last.text.Length-1])
                  {
                     case '!':
                        spaces=this.space_exclamation;
                        break;
                     case ',':
                        spaces=this.space_comma;
                        break;
                     case '-':
                     default:
                        spaces=1;
                        break;
                     case '.':
                        spaces=this.space_period;
                        break;
                     case '?':
                        spaces=this.space_question;
                        break;
                     case ':':
                        spaces=this.space_colon;
                        break;
                     case ';':
                        spaces=this.space_semicolon;
                        break;
                  }
               }
            }
            
            string tail=new string(' ',spaces)+wtext;
            
            if(last.fnum==fnum)
            {
               Size count=TextSize(last.text+tail,font,device.paper.ppi.Height,gtest);
               int delta=count.Width-last.sdraw.Width;

               if(state.cursor.pdraw.X+delta>area.Right-state.para.iright)
               {
                  // The word doesn't fit on the
                  // line!...
                  
                  next=true;
               }
               else if(last.c_text.R==state.color.c_text.R && last.c_text.G==state.color.c_text.G
               && last.c_text.B==state.color.c_text.B && last.c_text.A==state.color.c_text.A)
               {
                  // The word might be able to fit
                  // on the line!...
                  
                  int v=state.para.justify;
                  if(v==3)
                  {
                     state.cursor.pdraw.X+=delta-vsize.Width;
                  }
                  else
                  {
                     if(r.Length>0)
                     {
                        MyRef link=new MyRef();
                        link.key=r;
                        link.word=last;
                        link.index=last.text.Length+spaces;
                        link.length=wtext.Length;
                        
                        unresolved.Add(link);
                     }
                  
                     last.text+=tail;
                     last.sdraw.Width+=delta;
                     
                     state.cursor.pdraw.X+=delta;
                     
                     found=false;
                  }
               }
               else
               {
                  // Different color so the word starts
                  // a new entry on the same line!...
                  
                  state.cursor.pdraw.X+=delta-vsize.Width;
               }
            }
            else
            {
               int delta=TextSize(tail,font,device.paper.ppi.Height,gtest).Width;
               
               if(state.cursor.pdraw.X+delta>area.Right-state.para.iright)
               {
                  // The word (or fragment) won't fit
                  // on the line!...
                  
                  next=true;
               }
               else
               {
                  // The word (or fragment) is part of
                  // the same line!...
                  
                  state.cursor.pdraw.X+=delta-vsize.Width;
               }
            }
            
            if(next)
            {
               // The word won't fit on the line so prepare
               // for the next get to the last one!...
               
               int feed=TextJustify(false);
               
               int rows=feed*120/100*20;
               rows=(int)(rows*state.para.spacing);
               
               state.cursor.pdraw.Y+=rows;
               if(state.cursor.pdraw.Y>area.Height-state.margin.bottom)
               {
                  state.column.number++;
                  if(state.column.number>state.column.total)
                  {
                     if(state.page.number<state.page.total)
                     {
                        Size psize=state.page.GetSize(state.page.number);
                        DoInsert(state.page.number+1,psize);
                     }
                  
                     state.page.number++;
                     state.column.number=1;
                  }
                  
                  area=state.GetArea(state.page.number,state.column.number);
                  state.cursor.pdraw.Y=state.margin.top;
               }
               state.cursor.pdraw.X=area.Left+state.para.ileft;
            }
         }
         
         if(found)
         {
            // *** Put new word onto page (chain) at cursor position...
            
            MyWord word=new MyWord();
            
            if(r.Length>0)
            {
               MyRef link=new MyRef();
               link.key=r;
               link.word=word;
               link.index=0;
               link.length=wtext.Length;
               
               unresolved.Add(link);
            }
            
            word.page=state.page.number;
            
            word.pdraw.X=state.cursor.pdraw.X;
            
            if(font.sub)
            {
               word.pdraw.Y=state.cursor.pdraw.Y+(int)(font.size*20*0.6f);
            }
            else
            {
               word.pdraw.Y=state.cursor.pdraw.Y;
            }
            
            word.sdraw.Width=vsize.Width;
            word.sdraw.Height=vsize.Height;
            
            word.text=wtext;
            word.fnum=fnum;
            word.c_text=state.color.c_text;
            
            Dirty(word.page,ColorTest(word.c_text));
            
            contents.Add(word);

            state.cursor.pdraw.X+=vsize.Width;
            state.chain.words.Add(word);
         }
         state.cursor.home=0;
      }

      /// <summary>
      /// Dirty a page and trigger the new page event.
      /// </summary>
      /// <param name="pnum">Page to dirty.</param>
      /// <param name="bits">Bits to dirty with.</param>
      private void Dirty(int pnum,int bits)
      {
         if(state.page.Dirty(pnum,bits))
         {
            if(OnNewPage!=null)
            {
               OnNewPage(this,pnum);
            }
         }
      }

      /// <summary>
      /// Append a new page.
      /// </summary>
      /// <param name="psize">Page size for new page.</param>
      private void DoAppend(Size psize)
      {
         state.page.Append(psize);
      }
      /// <summary>
      /// Insert a new page and adjust existing ones after.
      /// </summary>
      /// <param name="pnum">Page number to insert at.</param>
      /// <param name="psize">Page size for new one.</param>
      private void DoInsert(int pnum,Size psize)
      {
         int count=contents.Count;
         
         int i=0;
         while(i<count)
         {
            MyContent content=(MyContent)contents[i];
            if(content.page>=pnum)
            {
               content.page++;
            }
            i++;
         }
         
         count=sigcaps.Count;
         
         i=0;
         while(i<count)
         {
            MySigCap mysigcap=(MySigCap)sigcaps[i];
            if(mysigcap.page>=pnum)
            {
               mysigcap.page++;
            }
            i++;
         }
         
         count=sigdates.Count;
         
         i=0;
         while(i<count)
         {
            MySigDate mysigdate=(MySigDate)sigdates[i];
            if(mysigdate.page>=pnum)
            {
               mysigdate.page++;
            }
            i++;
         }
      
         state.page.Insert(pnum,psize);
      }
      /// <summary>
      /// Delete a page and adjust existing ones after.
      /// </summary>
      /// <param name="pnum">Page number to delete.</param>
      private void DoDelete(int pnum)
      {
         int count,i;
         
         int m=System.Math.Abs(pnum);
         
         ArrayList temp=new ArrayList();
         
         count=fonts.Count;
         for(i=0;i<count;i++)
         {
            temp.Add(false);
         }

         // *** Delete associated contents...

         count=contents.Count;
         i=count;
         while(i>0)
         {
            i--;
            MyContent content=(MyContent)contents[i];

            bool found=true;
            if(pnum>0)
            {
               if(content.page==m)
               {
                  found=false;
               }
               else if(content.page>m)
               {
                  content.page--;
               }
            }
            else
            {
               if(content.page==m)
               {
                  content.page=1;
               }
               else
               {
                  found=false;
               }
            }
            
            if(!found)
            {
               if(content is MyImage)
               {
                  MyImage image=(MyImage)content;
                  
                  int temp_num=-1;
                  
                  int found_num;
                  for(found_num=i+1;found_num<count;found_num++)
                  {
                     MyContent content2=(MyContent)contents[found_num];
                     
                     if(content2 is MyImage)
                     {
                        MyImage image2=(MyImage)content2;
                        if(image2.refer==i)
                        {
                           image2.refer=temp_num;
                           if(temp_num==-1)
                           {
                              image2.crc=image.crc;
                              image2.cache=image.cache;
                              image2.bshow=image.bshow;
                              temp_num=found_num-1;
                           }
                        }
                        else if(image2.refer>i)
                        {
                           image2.refer--;
                        }
                     }
                  }
                  
                  if(temp_num==-1)
                  {
                     image.Free();
                  }
               }
               else
               {
                  content.Free();
               }
               
               contents.RemoveAt(i);
               count--;
            }
            else
            {
               if(content is MyWord)
               {
                  MyWord word=(MyWord)content;
                  temp[word.fnum]=true;
               }
            }
         }
         
         // *** Delete associated signatures - captions...
         
         count=sigcaps.Count;
         i=count;
         while(i>0)
         {
            i--;
            MySigCap sigcap=(MySigCap)sigcaps[i];

            bool found=true;
            if(pnum>0)
            {
               if(sigcap.page==m)
               {
                  found=false;
               }
               else if(sigcap.page>m)
               {
                  sigcap.page--;
               }
            }
            else
            {
               if(sigcap.page==m)
               {
                  sigcap.page=1;
               }
               else
               {
                  found=false;
               }
            }
            
            if(!found)
            {
               sigcap.Free();
               sigcaps.RemoveAt(i);
               count--;
            }
         }
         
         // *** Delete associated signatures - dates...
         
         count=sigdates.Count;
         i=count;
         while(i>0)
         {
            i--;
            MySigDate sigdate=(MySigDate)sigdates[i];

            bool found=true;
            if(pnum>0)
            {
               if(sigdate.page==m)
               {
                  found=false;
               }
               else if(sigdate.page>m)
               {
                  sigdate.page--;
               }
            }
            else
            {
               if(sigdate.page==m)
               {
                  sigdate.page=1;
               }
               else
               {
                  found=false;
               }
            }
            
            if(!found)
            {
               sigdates.RemoveAt(i);
               count--;
            }
            else
            {
               temp[sigdate.fnum]=true;
            }
         }

         // *** Delete unused fonts...
         
         ArrayList indices=new ArrayList();
         
         int quadrant=0;
         
         count=fonts.Count;
         for(i=0;i<count;i++)
         {
            if(!(bool)temp[i])
            {
               indices.Add(-1);
            }
            else
            {
               indices.Add(quadrant);
               quadrant++;
            }
         }
         
         count=contents.Count;
         for(i=0;i<count;i++)
         {
            MyContent content=(MyContent)contents[i];
            if(content is MyWord)
            {
               MyWord word=(MyWord)content;
               word.fnum=(int)indices[word.fnum];
            }
         }
         
         count=sigdates.Count;
         for(i=0;i<count;i++)
         {
            MySigDate sigdate=(MySigDate)sigdates[i];
            sigdate.fnum=(int)indices[sigdate.fnum];
         }
         
         count=fonts.Count;
         i=count;
         while(i>0)
         {
            i--;
            MyFont font=(MyFont)fonts[i];
            if(!(bool)temp[i])
            {
               font.Free();
               fonts.RemoveAt(i);
               count--;
            }
         }
         
         // *** Now delete the page...
         
         state.page.Delete(pnum);
      }

      /// <summary>
      /// Advance cursor to next paragraph.
      /// </summary>
      /// <param name="feed">Feed size for new lines.</param>
      private void NextParagraph(int feed)
      {
         int rows=feed*120/100*20;
         rows=(int)(rows*state.para.spacing);
         
         state.cursor.pdraw.Y+=rows;
         
         Rectangle area=state.GetArea(state.page.number,state.column.number);
         if(state.cursor.pdraw.Y>area.Height-state.margin.bottom)
         {
            NextColumn();
         }
         else
         {
            HomeParagraph();
         }
      }
      /// <summary>
      /// Advance cursor to next column.
      /// </summary>
      private void NextColumn()
      {
         state.column.number++;
         if(state.column.number>state.column.total)
         {
            NextPage();
         }
         else
         {
            HomeColumn();
         }
      }
      /// <summary>
      /// Advance cursor to next page.
      /// </summary>
      private void NextPage()
      {
         if(state.page.number<state.page.total)
         {
            Size psize=state.page.GetSize(state.page.number);
            DoInsert(state.page.number+1,psize);
         }
                  
         state.page.number++;
         HomePage();
      }
      /// <summary>
      /// Advance cursor to paragraph home.
      /// </summary>
      private void HomeParagraph()
      {
         state.cursor.pdraw.X=state.GetArea(state.page.number,state.column.number).X+state.para.ileft+state.para.ifirst;
         state.cursor.home|=1;
      }
      /// <summary>
      /// Advance cursor to column home.
      /// </summary>
      private void HomeColumn()
      {
         state.cursor.pdraw.Y=state.margin.top;
         state.cursor.home|=2;
         
         HomeParagraph();
      }
      /// <summary>
      /// Advance cursor to page home.
      /// </summary>
      private void HomePage()
      {
         state.column.number=1;
         
         HomeColumn();
      }

      // *************************************************************************************
      // This function justifies a line - different methods...
      // *************************************************************************************
      
      /// <summary>
      /// Justifies a sufficient text chain.
      /// </summary>
      /// <param name="end">The line ended with enter!</param>
      /// <returns>Text size height.</returns>
      private int TextJustify(bool end)
      {
         int feed;
      
         if(state.chain.length>0)
         {
            feed=state.chain.GetSize(fonts);
            
            int i,count=state.chain.length;
            for(i=0;i<count;i++)
            {
               MyWord word=state.chain[i];
               MyFont font=(MyFont)fonts[word.fnum];
            
               int delta=(feed-font.size)*20;
               word.pdraw.Y+=delta;
            }
            
            Rectangle area=state.GetArea(state.page.number,state.column.number);
            
            int value=area.Right-state.para.iright-state.cursor.pdraw.X;
            switch(state.para.justify)
            {
               case 1: // Centered...

                  value/=2;
                  
                  for(i=0;i<count;i++)
                  {
                     MyWord word=state.chain[i];
                     word.pdraw.X+=value;
                  }
                  
                  break;
               case 2: // Right...
               
                  for(i=0;i<count;i++)
                  {
                     MyWord word=state.chain[i];
                     word.pdraw.X+=value;
                  }
                  
                  break;
               case 3: // Full...
               
                  if(!end)
                  {
                     int j=count-1;
                     if(j>0)
                     {
                        for(i=0;i<count;i++)
                        {
                           if(i>0)
                           {
                              MyWord word=state.chain[i];
                              word.pdraw.X+=value*i/j;
                           }
                        }
                     }
                  }
                  
                  break;
               default: // Left...
                  break;
            }
            
            state.chain.Reset();
         }
         else
         {
            feed=state.font.size;
         }
         
         return feed;
      }

      // *************************************************************************************
      // Gets text size...
      // *************************************************************************************

      /// <summary>
      /// Get text measure.
      /// </summary>
      /// <param name="text">The text fragement.</param>
      /// <param name="font">The MyFont style.</param>
      /// <param name="r">The resolution.</param>
      /// <param name="gtest">Graphics context for measuring.</param>
      /// <returns>The Size of the text in twips.</returns>
      private Size TextSize(string text,MyFont font,int r,Graphics gtest)
      {
         Size size=Size.Empty;
         if(text.Length>0)
         {
            if(text[text.Length-1]==' ')
            {
               text=text.Substring(0,text.Length-1)+'.';
            }
            
            Font myfont=font.Make(r);
            
            SizeF sizeF=gtest.MeasureString(text,myfont,0,StringFormat.GenericTypographic);
            size.Width=(int)(sizeF.Width*1440/r);
            size.Height=(int)(sizeF.Height*1440/r);
         }
         return size;
      }
      
      // *************************************************************************************
      // Load a new or existing font...
      // *************************************************************************************
      
      /// <summary>
      /// Load or find a font for drawing.
      /// </summary>
      /// <param name="name">The font name.</param>
      /// <param name="size">The font size.</param>
      /// <param name="bold">The font is bold.</param>
      /// <param name="under">The font is underlined.</param>
      /// <param name="italic">The font is italic.</param>
      /// <param name="super">The font is superscripted.</param>
      /// <param name="sub">The font is subscripted.</param>
      /// <returns>The index into the font array.</returns>
      private int LoadFont(string name,int size,bool bold,bool under,
      bool italic,bool super,bool sub)
      {
         bool found=false;

         int fnum=fonts.Count;
         int i;
         for(i=0;i<fnum;i++)
         {
            MyFont font=(MyFont)fonts[i];
            
            if(string.Compare(font.name,name,true)==0
            && font.size==size && font.bold==bold
            && font.under==under && font.italic==italic
            && font.super==super && font.sub==sub)
            {
               found=true;
               break;
            }
         }
         
         if(!found)
         {
            MyFont font=new MyFont();

            font.name=name;
            font.size=size;
            font.bold=bold;
            font.under=under;
            font.italic=italic;
            font.super=super;
            font.sub=sub;
         
            fonts.Add(font);
         }

         return i;
      }

      // *************************************************************************************
      // Bucket the color into one of two groups black or white, other...
      // *************************************************************************************

      /// <summary>
      /// Adjusts bucket for color for page.
      /// </summary>
      /// <param name="c">Color to bucket.</param>
      /// <returns>Bucket number.</returns>
      private int ColorTest(Color c)
      {
         int c_temp;
      
         if((c.R==0 && c.G==0 && c.B==0)
         || (c.R==255 && c.G==255 && c.B==255))
         {
            c_temp=1;
         }
         else
         {
            c_temp=2;
         }
         
         return c_temp;
      }

      // *************************************************************************************
      // Various conversion routines...
      // *************************************************************************************

      /// <summary>
      /// Parses path points - takes into account current position...
      /// </summary>
      /// <param name="t">A String containing absolute path points.</param>
      /// <returns>An array of Point structures in absolute units.</returns>
      private Point[] ParsePoints(string t)
      {
         string[] p=t.Split('/');
         int pcount=p.Length;

         Point[] points=new Point[pcount];
         for(int i=0;i<pcount;i++)
         {
            string[] c=p[i].Split(':');
            int ccount=c.Length;

            if(ccount==2)
            {
               points[i].X=Relative(c[0],this.CursorX);
               points[i].Y=Relative(c[1],this.CursorY);
            }
            else
            {
               throw new Exception("Library.Canvas - Invalid number of coordinates");
            }
         }
         
         return points;
      }
      
      /// <summary>
      /// Cache routine for pictures and such...
      /// </summary>
      /// <param name="name">The local document name for data.</param>
      /// <returns>The file data or null if not cache hit.</returns>
      private byte[] CacheIn(string name)
      {
         byte[] data=null;
         if(c_dir.Length>0)
         {
            string file=c_dir+name;
            if(File.Exists(file))
            {
               FileStream input=new FileStream(file,FileMode.Open,FileAccess.Read);
               int flength=(int)input.Length;
               data=new byte[flength];
               input.Read(data,0,flength);
               input.Close();
            }
         }
         return data;
      }
      /// <summary>
      /// Cache routine for pictures and such.
      /// </summary>
      /// <param name="name">The local document name for data.</param>
      /// <param name="data">The file data to write.</param>
      private void CacheOut(string name,byte[] data)
      {
         if(c_dir.Length>0)
         {
            string file=c_dir+name;
            FileStream output=new FileStream(file,
            FileMode.Create,FileAccess.Write);
            output.Write(data,0,data.Length);
            output.Close();
         }
      }
      
      /// <summary>
      /// Frees any allocated resources - used for garbage collection.
      /// </summary>
      private void Free()
      {
         stack.Clear();

         foreach(MyFont item in fonts)
         {
            item.Free();
         }
         fonts.Clear();
         
         foreach(MyContent item in contents)
         {
            item.Free();
         }
         contents.Clear();
         
         foreach(MySigCap item in sigcaps)
         {
            item.Free();
         }
         sigcaps.Clear();
         
         foreach(MySigDate item in sigdates)
         {
            item.Free();
         }
         sigdates.Clear();
         
         dictionary.Clear();
         unresolved.Clear();
         bookmarks.Clear();
      }

      // ***************************************************************************
      // Imported canvas file format so only parts...
      // ***************************************************************************

      protected class CanvasHead:FileHead
      {
         // ***************************************************************************
         // Public members.
         // ***************************************************************************

         /// <summary>
         /// Constructor for Canvas file.
         /// </summary>
         public CanvasHead():base("Canvas",1,1) {}
      }
      
      // ***************************************************************************
      // Miscellany...
      // ***************************************************************************
      
      protected class TextUtility
      {
         // ***************************************************************************
         // Public members.
         // ***************************************************************************

         /// <summary>
         /// Get CRC-16 checksum from text.
         /// </summary>
         /// <returns>Calculated CRC-16 checksum.</returns>
         public static int CRC16(string text)
         {
            int m_int=0;
            
            if(text.Length>0)
            {
               UTF8Encoding m_utf8=new UTF8Encoding();
               byte[] m_data=m_utf8.GetBytes(text);
               
               CRC16 m_crc16=new CRC16();
               m_crc16.Start();
               m_crc16.DoData(m_data,m_data.Length);
               m_crc16.Stop();
               
               m_int=m_crc16.CRC;
            }
            
            return m_int;
         }
         /// <summary>
         /// Get CRC-32 checksum from text.
         /// </summary>
         /// <returns>Calculated CRC-32 checksum.</returns>
         public static long CRC32(string text)
         {
            long m_long=0;
            
            if(text.Length>0)
            {
               UTF8Encoding m_utf8=new UTF8Encoding();
               byte[] m_data=m_utf8.GetBytes(text);
               
               CRC32 m_crc32=new CRC32();
               m_crc32.Start();
               m_crc32.DoData(m_data,m_data.Length);
               m_crc32.Stop();
               
               m_long=m_crc32.CRC;
            }
            
            return m_long;
         }
         /// <summary>
         /// Get MD5 checksum from text.
         /// </summary>
         /// <returns>Calculated MD5 checksum.</returns>
         public static byte[] MD5Hash(string text)
         {
            byte[] m_data=new byte[16];
            
            if(text.Length>0)
            {
               UTF8Encoding m_utf8=new UTF8Encoding();
               byte[] m_text=m_utf8.GetBytes(text);

               using(MD5CryptoServiceProvider m_md5=new MD5CryptoServiceProvider())
                  m_data=m_md5.ComputeHash(m_text);
            }
            
            return m_data;
         }
      }
      
      // ***************************************************************************
      // Other public classes.
      // ***************************************************************************

      /// <summary>
      /// Defines information about the paper feeder for the document.
      /// </summary>
      public class InfoPaper
      {
         // ***************************************************************************
         // Public members.
         // ***************************************************************************

         /// <summary>
         /// Real size of paper.
         /// </summary>
         public Size size;
         /// <summary>
         /// Resolution of print device.
         /// </summary>
         public Size ppi;
         
         // ***************************************************************************
         // Public members and methods.
         // ***************************************************************************

         /// <summary>
         /// Constructor for a paper description instance.
         /// </summary>
         public InfoPaper()
         {
            this.size=Size.Empty;
            this.ppi=Size.Empty;
         }

         /// <summary>
         /// Determine if page is device landscape from portrate.
         /// </summary>
         /// <param name="page">The page to output from the document.</param>
         /// <returns>true if printer is in landscape mode but page is portrait.</returns>
         public bool PageRotate(InfoPage page)
         {
            bool flag=false;
            
            int z1=System.Math.Sign(page.size.Width-page.size.Height);
            int z2=System.Math.Sign(this.size.Width-this.size.Height);
            
            if(z1!=0 && z2!=0 && z1!=z2)
            {
               int z3=System.Math.Max(page.size.Width,page.size.Height);
               int z4=System.Math.Min(this.size.Width,this.size.Height);
               
               if(z3>z4){flag=true;}
            }
            
            return flag;
         }
         /// <summary>
         /// Calculate a page scale ratio.
         /// </summary>
         /// <param name="page">The page to output from the document.</param>
         /// <param name="rotate">Page will be rotated on device.</param>
         /// <returns>Scale ratio of at most 1.0.</returns>
         public decimal PageScale(InfoPage page,bool rotate)
         {
            int width=this.size.Width,height=this.size.Height;
            
            if(rotate)
            {
               UtilSwap.Swap(ref width,ref height);
            }
            
            decimal q1=(decimal)width/(decimal)page.size.Width;
            decimal q2=(decimal)height/(decimal)page.size.Height;
            
            return System.Math.Min(1.0m,System.Math.Min(q1,q2));
         }
      }

      /// <summary>
      /// Defines information about a page in the document.
      /// </summary>
      public class InfoPage
      {
         // ***************************************************************************
         // Public members.
         // ***************************************************************************

         /// <summary>
         /// Page drawing mode.
         /// </summary>
         public CanvasRenderMode render;
         /// <summary>
         /// Page size (1/1440 of an inch).
         /// </summary>
         public Size size;
         /// <summary>
         /// Page format bits.
         /// </summary>
         public int format;
         
         // ***************************************************************************
         // Public methods.
         // ***************************************************************************

         /// <summary>
         /// Constructor for default instance.
         /// </summary>
         public InfoPage()
         {
            render=CanvasRenderMode.RenderByGroup;
            size=Size.Empty;
            format=0;
         }
         /// <summary>
         /// Constructor for instance from scratch.
         /// </summary>
         /// <param name="render">Default drawing mode.</param>
         /// <param name="size">Default page size.</param>
         public InfoPage(CanvasRenderMode render,Size size)
         {
            this.render=render;
            this.size.Width=size.Width;
            this.size.Height=size.Height;
            this.format=0;
         }
         /// <summary>
         /// Constructor for copy.
         /// </summary>
         /// <param name="page">Copy from info.</param>
         public InfoPage(InfoPage page)
         {
            render=page.render;
            size.Width=page.size.Width;
            size.Height=page.size.Height;
            format=page.format;
         }
      }

      /// <summary>
      /// Defines columns in the document layout.
      /// </summary>
      public class InfoColumn
      {
         // ***************************************************************************
         // Public members.
         // ***************************************************************************

         /// <summary>
         /// Column width (1/1440 of an inch).
         /// </summary>
         public int width;
         /// <summary>
         /// Column separation (1/1440 of an inch).
         /// </summary>
         public int space;
         
         // ***************************************************************************
         // Public methods.
         // ***************************************************************************

         /// <summary>
         /// Constructor for default instance.
         /// </summary>
         public InfoColumn()
         {
            this.width=0;
            this.space=0;
         }
         /// <summary>
         /// Constructor for instance from scratch.
         /// </summary>
         /// <param name="width">Default width.</param>
         /// <param name="space">Default separation.</param>
         public InfoColumn(int width,int space)
         {
            this.width=width;
            this.space=space;
         }
         /// <summary>
         /// Constructor for copy.
         /// </summary>
         /// <param name="column">Copy from info.</param>
         public InfoColumn(InfoColumn column)
         {
            this.width=column.width;
            this.space=column.space;
         }
      }
      
      // ***************************************************************************
      // Protected and private (internal) classes...
      // ***************************************************************************
      
      protected class TheDevice
      {
         public string name;
         public Canvas.InfoPaper paper;
         public int ppi;
         
         // *** C'tor, etc...
         
         public TheDevice()
         {
            this.name=string.Empty;
            this.paper=new Canvas.InfoPaper();
            this.ppi=0;
         }
      }
      
      protected class TheState
      {
         // ***************************************************************************
         // Public members.
         // ***************************************************************************
         
         public ThePage page;
         public TheMargin margin;
         public TheColumn column;
         public ThePara para;
         public TheCursor cursor;
         public TheFont font;
         public TheColor color;
         public TheChain chain;

         // ***************************************************************************
         // Public methods.
         // ***************************************************************************

         public TheState()
         {
            this.page=new ThePage();
            this.margin=new TheMargin();
            this.column=new TheColumn();
            this.para=new ThePara();
            this.cursor=new TheCursor();
            this.font=new TheFont();
            this.color=new TheColor();
            this.chain=new TheChain();
         }
         /// <summary>
         /// Set state back to defaults.
         /// </summary>
         public void Reset()
         {
            this.page.Reset();
            this.margin.Reset();
            this.column.Reset();
            this.para.Reset();
            this.cursor.Reset();
            this.font.Reset();
            this.color.Reset();
            this.chain.Reset();
         }
         /// <summary>
         /// Copy another state to this one.
         /// </summary>
         /// <param name="state">Source state.</param>
         public void Copy(TheState state)
         {
            this.page.Copy(state.page);
            this.margin.Copy(state.margin);
            this.column.Copy(state.column);
            this.para.Copy(state.para);
            this.cursor.Copy(state.cursor);
            this.font.Copy(state.font);
            this.color.Copy(state.color);
            this.chain.Copy(state.chain);
         }
         
         // ***************************************************************************
         // Public methods.
         // ***************************************************************************
         
         /// <summary>
         /// Generate column info using the column parameters
         /// to divide a page.
         /// </summary>
         /// <param name="pnum">Page number.</param>
         /// <returns>Column info structure.</returns>
         public InfoColumn DefInfoColumn(int pnum)
         {
            Size size=this.page.GetSize(pnum);
            
            return this.DefInfoColumn(size);
         }
         /// <summary>
         /// Generate column info using the column parameters
         /// to divide a page.
         /// </summary>
         /// <param name="size">Page size.</param>
         /// <returns>Column info structure.</returns>
         public InfoColumn DefInfoColumn(Size size)
         {
            int width=(size.Width-this.margin.left-this.margin.right-(this.column.total-1)*this.column.space)/this.column.total;
            int space=this.column.space;
            
            return new InfoColumn(width,space);
         }
         /// <summary>
         /// Query a page for canvas area.
         /// </summary>
         /// <param name="pnum">Page number.</param>
         /// <param name="cnum">Column number.</param>
         /// <returns>Area rectangle.</returns>
         public Rectangle GetArea(int pnum,int cnum)
         {
            Rectangle rectangle=Rectangle.Empty;
            Size size=this.page.GetSize(pnum);
            
            InfoColumn column=this.DefInfoColumn(size);
            
            rectangle.Y=0;
            rectangle.X=margin.left;
               
            int count=this.column.list.Count;
            
            for(int i=0;i<cnum;i++)
            {
               InfoColumn column2=column;
               if(i<count)
               {
                  column2=(InfoColumn)this.column.list[i];
               }
               
               if(i==cnum-1)
               {
                  rectangle.Width=column2.width;
               }
               else
               {
                  rectangle.X+=column2.width+column2.space;
               }
            }

            rectangle.Height=size.Height;
            
            return rectangle;
         }
         /// <summary>
         /// Go to beginning of any positions that requested by command.
         /// </summary>
         public void ResolveHome()
         {
            if((this.cursor.home&1)!=0)
            {
               this.cursor.pdraw.X=this.GetArea(this.page.number,this.column.number).X+this.para.ileft+this.para.ifirst;
            }
            if((this.cursor.home&2)!=0)
            {
               this.cursor.pdraw.Y=this.margin.top;
            }
         }

         // ***************************************************************************
         // Other protected and private (internal) classes.
         // ***************************************************************************

         public class ThePage
         {
            // ***************************************************************************
            // Public members.
            // ***************************************************************************

            /// <summary>
            /// Current page render mode.
            /// </summary>
            public CanvasRenderMode render;
            /// <summary>
            /// Default page size.
            /// </summary>
            public Size psize;
            /// <summary>
            /// The current page.
            /// </summary>
            public int number;
            /// <summary>
            /// The total number of pages.
            /// </summary>
            public int total;
            /// <summary>
            /// ArrayList of InfoPage class (page).
            /// </summary>
            public ArrayList list;

            // ***************************************************************************
            // Public methods.
            // ***************************************************************************

            public ThePage()
            {
               this.list=new ArrayList();
               this.Reset();
            }
            /// <summary>
            /// Reset state to defaults.
            /// </summary>
            public void Reset()
            {
               this.render=CanvasRenderMode.RenderByGroup;
               this.psize=Size.Empty;
               this.number=0;
               this.total=0;
               this.list.Clear();
            }
            /// <summary>
            /// Copy state from another instance.
            /// </summary>
            /// <param name="page">Source copy.</param>
            public void Copy(ThePage page)
            {
               this.render=page.render;
               this.psize.Width=page.psize.Width;
               this.psize.Height=page.psize.Height;
               this.number=page.number;
               this.total=page.total;
               this.list.Clear();
               int count=page.list.Count;
               for(int i=0;i<count;i++)
               {
                  this.list.Add(new InfoPage((InfoPage)page.list[i]));
               }
            }
            /// <summary>
            /// Get the page size.
            /// </summary>
            /// <param name="pnum">Page number.</param>
            /// <returns>Size of paper.</returns>
            public Size GetSize(int pnum)
            {
               Size size=Size.Empty;
               if(this.total==0)
               {
                  size.Width=this.psize.Width;
                  size.Height=this.psize.Height;
               }
               else
               {
                  InfoPage temp=(InfoPage)this.list[System.Math.Min(pnum,this.total)-1];
                  size.Width=temp.size.Width;
                  size.Height=temp.size.Height;
               }
               return size;
            }
            /// <summary>
            /// Set the page size.
            /// </summary>
            /// <param name="pnum">Page number.</param>
            /// <param name="size">Page size.</param>
            public void SetSize(int pnum,Size size)
            {
               if(size.Width<1440 || size.Width>34560
               || size.Height<1440 || size.Height>34560)
               {
                  throw new Exception("Library.Canvas - Page size dimensions must be from 1 to 24 inches");
               }
               else
               {
                  if(this.total<pnum)
                  {
                     Size temp_size=this.GetSize(pnum);
                     for(int i=total;i<pnum;i++)
                     {
                        this.list.Add(new InfoPage(this.render,temp_size));
                     }
                     this.total=pnum;
                  }
   
                  InfoPage item=(InfoPage)this.list[pnum-1];
                  item.size.Width=size.Width;
                  item.size.Height=size.Height;
               }
            }
            /// <summary>
            /// Get the page format.
            /// </summary>
            /// <param name="pnum">Page number.</param>
            /// <returns>Page format.</returns>
            public int GetForm(int pnum)
            {
               int temp_form=0;
               if(this.total>=pnum)
               {
                  InfoPage item=(InfoPage)this.list[pnum-1];
                  temp_form=item.format;
               }
               return temp_form;
            }
            /// <summary>
            /// Get the page rendering mode.
            /// </summary>
            /// <param name="pnum">Page number.</param>
            /// <returns>Rendering mode.</returns>
            public CanvasRenderMode GetRender(int pnum)
            {
               CanvasRenderMode temp_render=this.render;
               if(this.total>=pnum)
               {
                  InfoPage item=(InfoPage)this.list[pnum-1];
                  temp_render=item.render;
               }
               return temp_render;
            }
            /// <summary>
            /// Set the page rendering mode.
            /// </summary>
            /// <param name="pnum">Page number.</param>
            /// <param name="render">Rendering mode.</param>
            public void SetRender(int pnum,CanvasRenderMode render)
            {
               if(this.total<pnum)
               {
                  Size temp_size=this.GetSize(pnum);
                  for(int i=total;i<pnum;i++)
                  {
                     this.list.Add(new InfoPage(this.render,temp_size));
                  }
                  this.total=pnum;
               }

               InfoPage item=(InfoPage)this.list[pnum-1];
               item.render=render;
            }
            /// <summary>
            /// Dirty the page with bits.
            /// </summary>
            /// <param name="pnum">Page number.</param>
            /// <param name="bits">Bits to dirty.</param>
            /// <returns>True if new page.</returns>
            public bool Dirty(int pnum,int bits)
            {
               bool flag=false;

               if(this.total<pnum)
               {
                  Size temp_size=this.GetSize(pnum);
                  for(int i=total;i<pnum;i++)
                  {
                     this.list.Add(new InfoPage(this.render,temp_size));
                  }
                  this.total=pnum;
               }
            
               InfoPage item=(InfoPage)this.list[pnum-1];
               if(item.format==0)
               {
                  flag=true;
               }
               item.format|=bits;

               return flag;
            }
            
            /// <summary>
            /// Append a page with size.
            /// </summary>
            /// <param name="size">Page size info.</param>
            public void Append(Size size)
            {
               this.list.Add(new InfoPage(this.render,size));
               this.total++;
            }
            /// <summary>
            /// Insert a page with size.
            /// </summary>
            /// <param name="pnum">Page number.</param>
            /// <param name="size">Size of page.</param>
            public void Insert(int pnum,Size size)
            {
               this.list.Insert(pnum-1,new InfoPage(this.render,size));
               this.total++;
               if(this.number>=pnum)
               {
                  this.number++;
               }
            }
            /// <summary>
            /// Delete a page.
            /// </summary>
            /// <param name="pnum">Page number.</param>
            public void Delete(int pnum)
            {
               int m=System.Math.Abs(pnum);

               if(pnum>0)
               {
                  list.RemoveAt(m-1);
                  this.total--;
                  if(this.number>m)
                  {
                     this.number--;
                  }
               }
               else
               {
                  InfoPage model=(InfoPage)this.list[m-1];
                  
                  this.list.Clear();
                  this.list.Add(model);
                  this.total=1;
                  
                  if(this.number>m)
                  {
                     this.number=total+1;
                  }
                  else
                  {
                     this.number=total;
                  }
               }
            }
         }
         
         public class TheMargin
         {
            // ***************************************************************************
            // Public members.
            // ***************************************************************************

            /// <summary>
            /// Top margin (1/1440 inch).
            /// </summary>
            public int top;
            /// <summary>
            /// Bottom margin (1/1440 inch).
            /// </summary>
            public int bottom;
            /// <summary>
            /// Left margin (1/1440 inch).
            /// </summary>
            public int left;
            /// <summary>
            /// Right margin (1/1440 inch).
            /// </summary>
            public int right;

            // ***************************************************************************
            // Public methods.
            // ***************************************************************************

            public TheMargin()
            {
               this.Reset();
            }
            /// <summary>
            /// Reset state to defaults.
            /// </summary>
            public void Reset()
            {
               this.top=1440;
               this.bottom=1440;
               this.left=1440;
               this.right=1440;
            }
            /// <summary>
            /// Copy state from another instance.
            /// </summary>
            /// <param name="margin">Source copy.</param>
            public void Copy(TheMargin margin)
            {
               this.top=margin.top;
               this.bottom=margin.bottom;
               this.left=margin.left;
               this.right=margin.right;
            }
         }
         
         public class TheColumn
         {
            // ***************************************************************************
            // Public members.
            // ***************************************************************************

            /// <summary>
            /// Default column attributes.
            /// </summary>
            public int total;
            /// <summary>
            /// Default column space (1/1440 of an inch).
            /// </summary>
            public int space;
            /// <summary>
            /// ArrayList of InfoColumn class (column).
            /// </summary>
            public ArrayList list;
            /// <summary>
            /// Column state attribute.
            /// </summary>
            public int number;

            // ***************************************************************************
            // Public methods.
            // ***************************************************************************

            /// <summary>
            /// Constructor for default instance.
            /// </summary>
            public TheColumn()
            {
               this.list=new ArrayList();
               this.Reset();
            }
            /// <summary>
            /// Reset state to defaults.
            /// </summary>
            public void Reset()
            {
               this.total=1;
               this.space=720;
               this.list.Clear();
               this.number=1;
            }
            /// <summary>
            /// Copy state from another instance.
            /// </summary>
            /// <param name="column">Source copy.</param>
            public void Copy(TheColumn column)
            {
               this.total=column.total;
               this.space=column.space;
               this.list.Clear();
               int count=column.list.Count;
               for(int i=0;i<count;i++)
               {
                  this.list.Add(new InfoColumn((InfoColumn)column.list[i]));
               }
               this.number=column.number;
            }
         }

         public class ThePara
         {
            // ***************************************************************************
            // Public members.
            // ***************************************************************************

            /// <summary>
            /// Paragraph indentation (left).
            /// </summary>
            public int ileft;
            /// <summary>
            /// Paragraph indentation (right).
            /// </summary>
            public int iright;
            /// <summary>
            /// Paragraph indentation (first on line).
            /// </summary>
            public int ifirst;
            /// <summary>
            /// Paragraph justification mode.
            /// </summary>
            public int justify;
            /// <summary>
            /// Paragraph line spacing.
            /// </summary>
            public decimal spacing;

            // ***************************************************************************
            // Public methods.
            // ***************************************************************************

            public ThePara()
            {
               this.Reset();
            }
            /// <summary>
            /// Reset state to defaults.
            /// </summary>
            public void Reset()
            {
               this.ileft=0;
               this.iright=0;
               this.ifirst=0;
               this.justify=0;
               this.spacing=1.0m;
            }
            /// <summary>
            /// Copy state from another instance.
            /// </summary>
            /// <param name="para">Source copy.</param>
            public void Copy(ThePara para)
            {
               this.ileft=para.ileft;
               this.iright=para.iright;
               this.ifirst=para.ifirst;
               this.justify=para.justify;
               this.spacing=para.spacing;
            }
         }
         
         public class TheCursor
         {
            // ***************************************************************************
            // Public members.
            // ***************************************************************************

            /// <summary>
            /// Current cursor position for drawing.
            /// </summary>
            public Point pdraw;
            /// <summary>
            /// Cursor navigation control.
            /// </summary>
            public int home;

            // ***************************************************************************
            // Public methods.
            // ***************************************************************************

            public TheCursor()
            {
               this.Reset();
            }
            /// <summary>
            /// Reset state to defaults.
            /// </summary>
            public void Reset()
            {
               this.pdraw=Point.Empty;
               this.home=0;
            }
            /// <summary>
            /// Copy state from another instance.
            /// </summary>
            /// <param name="cursor">Source copy.</param>
            public void Copy(TheCursor cursor)
            {
               this.pdraw.X=cursor.pdraw.X;
               this.pdraw.Y=cursor.pdraw.Y;
               this.home=cursor.home;
            }
         }
         
         public class TheFont
         {
            // ***************************************************************************
            // Public members.
            // ***************************************************************************

            /// <summary>
            /// Default text font.
            /// </summary>
            public string name;
            /// <summary>
            /// Default text size.
            /// </summary>
            public int size;
            /// <summary>
            /// Bold font attribute.
            /// </summary>
            public bool bold;
            /// <summary>
            /// Underline font attribute.
            /// </summary>
            public bool under;
            /// <summary>
            /// Italic font attribute.
            /// </summary>
            public bool italic;
            /// <summary>
            /// Superscript font attribute.
            /// </summary>
            public bool super;
            /// <summary>
            /// Subscript font attribute.
            /// </summary>
            public bool sub;

            // ***************************************************************************
            // Public methods.
            // ***************************************************************************

            public TheFont()
            {
               this.Reset();
            }
            /// <summary>
            /// Reset state to defaults.
            /// </summary>
            public void Reset()
            {
               this.name="Times New Roman";
               this.size=12;
               this.bold=false;
               this.under=false;
               this.italic=false;
               this.super=false;
               this.sub=false;
            }
            /// <summary>
            /// Copy state from another instance.
            /// </summary>
            /// <param name="font">Source copy.</param>
            public void Copy(TheFont font)
            {
               this.name=font.name;
               this.size=font.size;
               this.bold=font.bold;
               this.under=font.under;
               this.italic=font.italic;
               this.super=font.super;
               this.sub=font.sub;
            }
         }
         
         public class TheColor
         {
            // ***************************************************************************
            // Public members.
            // ***************************************************************************

            /// <summary>
            /// Default text color.
            /// </summary>
            public Color c_text;
            /// <summary>
            /// Default graphic color.
            /// </summary>
            public Color c_line;
            /// <summary>
            /// Default fill color.
            /// </summary>
            public Color c_fill;

            // ***************************************************************************
            // Public methods.
            // ***************************************************************************

            public TheColor()
            {
               this.Reset();
            }
            /// <summary>
            /// Reset state to defaults.
            /// </summary>
            public void Reset()
            {
               this.c_text=Color.Black;
               this.c_line=Color.Black;
               this.c_fill=Color.White;
            }
            /// <summary>
            /// Copy state from another instance.
            /// </summary>
            /// <param name="color">Source copy.</param>
            public void Copy(TheColor color)
            {
               this.c_text=color.c_text;
               this.c_line=color.c_line;
               this.c_fill=color.c_fill;
            }
         }

         public class TheChain
         {
            // ***************************************************************************
            // Public members.
            // ***************************************************************************

            /// <summary>
            /// ArrayList of MyWord class (word).
            /// </summary>
            public ArrayList words;
            
            // ***************************************************************************
            // Public methods.
            // ***************************************************************************

            public TheChain()
            {
               this.words=new ArrayList();
               this.Reset();
            }
            /// <summary>
            /// Get word count.
            /// </summary>
            public int length
            {
               get { return this.words.Count; }
            }
            /// <summary>
            /// Get MyWord.
            /// </summary>
            public MyWord this[int i]
            {
               get { return (MyWord)this.words[i]; }
            }
            /// <summary>
            /// Reset state to defaults.
            /// </summary>
            public void Reset()
            {
               this.words.Clear();
            }
            /// <summary>
            /// Copy state from another instance.
            /// </summary>
            /// <param name="chain">Source copy.</param>
            public void Copy(TheChain chain)
            {
               this.words.Clear();
               int count=chain.words.Count;
               for(int i=0;i<count;i++)
               {
                  this.words.Add(chain.words[i]);
               }
            }
            /// <summary>
            /// Get chain height measure.
            /// </summary>
            /// <param name="fonts">Collection of MyFont class objects.</param>
            /// <returns>Text height.</returns>
            public int GetSize(ArrayList fonts)
            {
               int height=0;
            
               int count=this.words.Count;
               for(int i=0;i<count;i++)
               {
                  MyWord word=(MyWord)this.words[i];
                  MyFont font=(MyFont)fonts[word.fnum];
                  height=System.Math.Max(height,font.size);
               }
               
               return height;
            }
         }
      }
      
      protected class MyTrans
      {
         // ***************************************************************************
         // Public members.
         // ***************************************************************************

         /// <summary>
         /// Number of fonts.
         /// </summary>
         public int num_fonts;
         /// <summary>
         /// Number of contents.
         /// </summary>
         public int num_contents;
         /// <summary>
         /// Number of captions.
         /// </summary>
         public int num_sigcaps;
         /// <summary>
         /// Number of dates.
         /// </summary>
         public int num_sigdates;
         /// <summary>
         /// Initial state.
         /// </summary>
         public TheState state;
         
         // ***************************************************************************
         // Public methods.
         // ***************************************************************************
         
         /// <summary>
         /// Constructor to initialize instance.
         /// </summary>
         public MyTrans()
         {
            this.num_fonts=0;
            this.num_contents=0;
            this.num_sigcaps=0;
            this.num_sigdates=0;
            this.state=new Canvas.TheState();
         }
      }
   }
}
