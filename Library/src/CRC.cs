using System;
using System.IO.Hashing;

namespace Library
{
	// Running checksums of byte blocks: Start, DoData for each block, Stop, then read CRC.

	// CRC-32 (IEEE 802.3).
	public class CRC32
	{
		private Crc32 crc = new Crc32();
		public long CRC;

		public void Start()
		{
			crc.Reset();
			CRC = 0;
		}

		public void DoData(byte[] data, int size)
		{
			crc.Append(new ReadOnlySpan<byte>(data, 0, size));
		}

		public void Stop()
		{
			CRC = crc.GetCurrentHashAsUInt32();
		}
	}

	// CRC-16 (polynomial 0x8005, reflected, as 0xA001; initial value 0).
	public class CRC16
	{
		private static ushort[] table;
		private ushort run;
		public int CRC;

		public CRC16()
		{
			if (table == null)
			{
				ushort[] t = new ushort[256];
				for (int i = 0; i < 256; i++)
				{
					ushort c = (ushort)i;
					for (int k = 0; k < 8; k++)
						c = (ushort)(((c & 1) != 0) ? ((c >> 1) ^ 0xA001) : (c >> 1));
					t[i] = c;
				}
				table = t;
			}
		}

		public void Start()
		{
			run = 0;
			CRC = 0;
		}

		public void DoData(byte[] data, int size)
		{
			for (int i = 0; i < size; i++)
				run = (ushort)((run >> 8) ^ table[(run ^ data[i]) & 0xFF]);
		}

		public void Stop()
		{
			CRC = run;
		}
	}
}
