/*
 * Matches the vertical range of two graphs by comparing the index of each graph's last row, read
 * as its top value. SyncScale adds the higher graph's last row to the lower graph, while SyncRow
 * hands the higher graph's whole row list to the lower graph through RowSet. GraphColumn and
 * GraphRow pair a position with a label.
 */
using System;
using System.Collections;

namespace Library
{
	public class
	GraphColumn
	{
		public int
			index;

		public String
			text;

		public
		GraphColumn(int index, String text)
		{
			this.index = index;
			this.text = text;
		}
	}

	public class
	GraphRow
	{
		public double
			index;

		public String
			text;

		public
		GraphRow(double index, String text)
		{
			this.index = index;
			this.text = text;
		}
	}

	public class
	GraphUtil
	{
		public static void
		SyncScale(
			Graph graph_a,
			Graph graph_b)
		{
			ArrayList
				row_a,row_b;
			double
				max_a,max_b;
			GraphRow
				graph;

			row_a = graph_a.RowGet();
			row_b = graph_b.RowGet();

			// An empty graph counts as having a top of zero.
			max_a = 0;
			max_b = 0;

			if( row_a.Count > 0 )
			{
				max_a = ((GraphRow)row_a[row_a.Count-1]).index;
			}

			if( row_b.Count > 0 )
			{
				max_b = ((GraphRow)row_b[row_b.Count-1]).index;
			}

			// Equal tops give a sign of 0, which matches no case and leaves both graphs unchanged.
			switch( Math.Sign(max_a-max_b) )
			{
				case -1:
					if( row_b.Count == 0 ) break;
					graph = ((GraphRow)row_b[row_b.Count-1]);
					graph_a.RowAdd(
						graph.index,
						graph.text
					);
					break;
				case +1:
					// An empty graph_a can still rank higher, for example at 0 against a last
					// index of -5 in graph_b, so there is no row to copy.
					if( row_a.Count == 0 ) break;
					graph = ((GraphRow)row_a[row_a.Count-1]);
					graph_b.RowAdd(
						graph.index,
						graph.text
					);
					break;
			}
		}

		public static void
		SyncRow(
			Graph graph_a,
			Graph graph_b)
		{
			ArrayList
				row_a,row_b;
			double
				max_a,max_b;

			row_a = graph_a.RowGet();
			row_b = graph_b.RowGet();

			max_a = 0;
			max_b = 0;

			if( row_a.Count > 0 )
			{
				max_a = ((GraphRow)row_a[row_a.Count-1]).index;
			}

			if( row_b.Count > 0 )
			{
				max_b = ((GraphRow)row_b[row_b.Count-1]).index;
			}

			switch( Math.Sign(max_a-max_b) )
			{
				// An empty graph_a loses the same way: 0 against graph_b's -5 lands in case +1,
				// and graph_b is handed the empty list.
				case -1:
					graph_a.RowSet(row_b);
					break;
				case +1:
					graph_b.RowSet(row_a);
					break;
			}
		}
	}
}
