/*
 * Names three vertical placements for shifting a macro pattern.
 */
namespace Library
{
	/// <summary>
	/// マクロパターンの上下シフト配置指定を表す列挙。
	/// </summary>
	public enum MacroYAlign
	{
		/// <summary>
		/// Values run 0, 1, 2.
		/// </summary>
		Top = 0,
		Center,
		Bottom
	}
}
