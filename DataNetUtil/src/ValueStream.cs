/*
 * Holds 100 decimal values indexed from 0, like CashStream but with no per-year count, and
 * combines streams by adding them entry by entry.
 */
using Library;

namespace DataNetUtil
{
	public class ValueStream
	{
		// type: public

		public object Tag;
		public decimal[] Data;

		// type: constructor, etc.

		public ValueStream()
		{
			Data = new decimal[100];
			Reset();
		}

		public void Reset()
		{
			Tag = null;
			for(int i1=0; i1<Data.Length; i1+=1)
			{
				Data[i1] = (decimal)0;
			}
		}
		public ValueStream Clone()
		{
			// The copy gets every entry but not Tag.
			ValueStream s = new ValueStream();
			for(int i1=0; i1<Data.Length; i1+=1)
			{
				s.Data[i1] = this.Data[i1];
			}
			return s;
		}

		// type: methods

		public void Accumulate(ValueStream that)
		{
			// that must hold at least as many entries as this stream, which is 100.
			for(int i1=0; i1<this.Data.Length; i1+=1)
			{
				this.Data[i1] += that.Data[i1];
			}
		}
	}
}
