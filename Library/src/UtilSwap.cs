/*
 * Exchanges the values of two variables of one type through a temporary.
 */
using System;

namespace Library
{
	public class UtilSwap
	{
		public static void Swap<T>(ref T a, ref T b)
		{
			T t = a;
			a = b;
			b = t;
		}
	}
}
