namespace Library
{
	// CtrlEditOutlay's Change: the column and the age (or year row) of a changed value
	public delegate void EventEditOutlayChange(int x, int y);
}
