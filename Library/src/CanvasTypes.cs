/*
 * Declares the callback types of a canvas: one polls for cancellation, one reports a new page, and
 * one draws page p onto a Graphics with two integer values. Also declares the render-mode enum and
 * a nine-position print placement enum, numbered row by row from upper left.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
	public delegate bool CallbackCanvasCancel();
	public delegate void CallbackCanvasOnNewPage(Canvas  c, int  p);
	public delegate void CallbackCanvasDraw(int p,System.Drawing.Graphics g,int rx,int ry,Canvas c);
	//=========================================================================
	public enum CanvasRenderMode{
		RenderByGroup=0,
		RenderInOrder=1
	}
	//-------------------------------------------------------------------------
	public enum CanvasPrintPos{
		UpperLeft   =0,
		UpperCenter =1,
		UpperRight  =2,
		CenterLeft  =3,
		CenterCenter=4,
		CenterRight =5,
		LowerLeft   =6,
		LowerCenter =7,
		LowerRight  =8
	}
}
