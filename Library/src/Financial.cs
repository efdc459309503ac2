using System;

namespace Library
{
	public class Financial
	{
		// The yearly rate, in percent, at which a premium paid now and deposits[y] paid mode times
		// in each year y of n years grow to the final value.
		public static decimal IRR(decimal premium, decimal final, int n, decimal[] deposits, int mode)
		{
			if (mode < 1) mode = 1;
			double lo = -0.99, hi = 10.0;
			if (Value(lo, premium, n, deposits, mode) > (double)final) return -100m;
			for (int i = 0; i < 200; i++)
			{
				double mid = (lo + hi) / 2;
				if (Value(mid, premium, n, deposits, mode) < (double)final) lo = mid;
				else hi = mid;
			}
			return (decimal)((lo + hi) / 2 * 100);
		}

		private static double Value(double r, decimal premium, int n, decimal[] deposits, int mode)
		{
			double v = (double)premium * Math.Pow(1 + r, n);
			for (int y = 0; y < n && y < deposits.Length; y++)
			{
				for (int k = 0; k < mode; k++)
				{
					v += (double)deposits[y] * Math.Pow(1 + r, n - y - (double)k / mode);
				}
			}
			return v;
		}
	}
}
