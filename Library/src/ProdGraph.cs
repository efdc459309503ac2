using System;

namespace Library
{
	// Base of a product's graph plug-in: ProdGraphLoad makes it by name and calls DoGraph, which
	// sets up the Graph for the graph named in DataOption's "Graph" from a calculation's DataOut.
	public abstract class ProdGraph
	{
		public string VNum;
		public string Comment;
		public Packet Info;
		public string RPath;

		public ProdGraph()
		{
			VNum = String.Empty;
			Comment = String.Empty;
			Info = new Packet();
			RPath = String.Empty;
		}

		public virtual void DoGraph(ProdProfile Profile, Packet DataPerson, Packet DataIn, Packet DataOut, Packet DataOption, Graph TheGraph)
		{
		}
	}
}
