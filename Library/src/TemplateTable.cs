using System;
using System.Text;

namespace Library
{
	public partial class Template
	{
		// Fills the table "$#table NAME ... $#entry ROW $#endentry ... $#endtable" with the rows given by
		// TableEntry: the text before $#entry and after $#endentry is kept once, ROW is repeated for each
		// row, and in it "~N" (ItemNumber and a number) takes the row's N-th item (items are split at
		// ItemNumber, the first is 1). The markers go; a table not found leaves the text as it is.
		public void DoTable(string name)
		{
			int dpos = 0;
			while (dpos < Data.Length) {
				if (!TestForString(Data,dpos,TableStart)) {
					dpos++;
					continue;
				}
				int npos = dpos + TableStart.Length;
				string tname = StringIn(Data,ref npos);
				int epos = Find(EntryStart,npos);
				int fpos = (epos == -1) ? -1 : Find(EntryStop,epos);
				int spos = (fpos == -1) ? -1 : Find(TableStop,fpos);
				if (String.Compare(tname,name,true) != 0 || spos == -1) {
					dpos = npos;
					continue;
				}
				// head, rows, tail
				byte [] temp = new byte[Data.Length + Bump];
				int tlen = 0;
				temp = Copy(temp,ref tlen,0,dpos);
				temp = Copy(temp,ref tlen,npos,epos);
				int rpos = epos + EntryStart.Length;
				for (int i = 0; i < Table.Count; i++) {
					string [] item = ((string) Table[i]).Split(ItemNumber);
					for (int j = rpos; j < fpos; ) {
						if (Data[j] == (byte) ItemNumber && j + 1 < fpos && IsNumeric(Data[j + 1])) {
							int n = 0;
							for (j++; j < fpos && IsNumeric(Data[j]); j++) {
								n = n * 10 + (Data[j] - 0x30);
							}
							string text = (n >= 1 && n <= item.Length) ? item[n - 1] : "";
							temp = BufferBump(temp,tlen,text.Length);
							StringOut(temp,ref tlen,text);
						} else {
							temp = BufferBump(temp,tlen,1);
							temp[tlen++] = Data[j++];
						}
					}
				}
				temp = Copy(temp,ref tlen,fpos + EntryStop.Length,spos);
				dpos = tlen;
				temp = Copy(temp,ref tlen,spos + TableStop.Length,Data.Length);
				Data = BufferNew(temp,tlen);
			}
		}

		private int Find(string text,int dpos)
		{
			for (; dpos < Data.Length; dpos++) {
				if (TestForString(Data,dpos,text)) return dpos;
			}
			return -1;
		}

		private byte [] Copy(byte [] temp,ref int tlen,int from,int to)
		{
			temp = BufferBump(temp,tlen,to - from);
			for (int i = from; i < to; i++) {
				temp[tlen++] = Data[i];
			}
			return temp;
		}
	}
}
