/*
 * Names the two ways a tool can be looked up; the explicit values fix the integer each name
 * converts to.
 */
namespace DataNetTool
{
	public enum ToolFindUsing
	{
		Barcode = 0,
		Name = 1,
	}
}
