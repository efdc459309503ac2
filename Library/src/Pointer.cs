using System;
using System.Runtime.InteropServices;

namespace Library
{
	/// <summary>Copies from unmanaged memory (e.g. locked bitmap bits).</summary>
	public class Pointer
	{
		public static byte[] GetByte(IntPtr p, int size)
		{
			byte[] b = new byte[size];
			Marshal.Copy(p, b, 0, size);
			return b;
		}
	}
}
