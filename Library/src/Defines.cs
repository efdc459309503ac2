/*
 * Declares the callbacks a ledger grid control raises, each addressed by cell column x and row y,
 * plus the flags and integer constants that set selection, cell borders, grid lines and alignment.
 */
using System;

namespace Library
{
    //=========================================================================
    //	Delegates
    //=========================================================================
    public delegate void EventLedgerCellClick(int x,int y,System.Drawing.Rectangle cell_rectangle,System.Drawing.Point mouse_offset,System.Windows.Forms.MouseButtons mouse_button);
    public delegate void EventLedgerCellOver(int x,int y);
    public delegate void EventLedgerCheckChange(int x,int y);
    public delegate void EventLedgerDoubleClick(int x,int y);
    public delegate void EventLedgerLinkClick(int x,int y,System.Windows.Forms.MouseButtons mouse_button);
    /// <summary>
    /// The query delegates return a bool, while the change notifications return nothing.
    /// </summary>
    public delegate bool EventLedgerQueryCheck(int x,int y,bool check);
    public delegate bool EventLedgerQueryRadio(int x,int y,bool select);
    public delegate void EventLedgerRadioChange(int x,int y);
    public delegate void EventLedgerScrolled();
    public delegate void EventLedgerSelectChange();

    [Flags]
    public enum LedgerAutoSelect
    {
        None = 0,
        Y = 0x1,
        X = 0x2,
        Both = 0x3,
        // the names the forms use: a click selects the row, or (All) the cell
        All = Both,
        Row = Y,
        Data = Y,
        Item = Y,
        Mouse = Y,
        MouseSingle = Y,
        jumpFirst = Y
    }
    [Flags]
    public enum LedgerCellLines
    {
        None = 0,
        Top = 0x1,
        Bottom = 0x2,
        Left = 0x4,
        Right = 0x8,
        Box = 0xF
    }
    [Flags]
    public enum LedgerGridLines
    {
        None = 0,
        Y = 0x1,
        X = 0x2,
        Both = 0x3,
        All = Both,
        none = None
    }
    // CtrlLedger's CellAlignX/CellAlignY are ints: 0 left (top), 1 centre (middle), 2 right (bottom)
    public static class LedgerAlignX { public const int Left = 0; }
    public static class LedgerAlignY { public const int Middle = 1; }
    public static class LedgerCellAlignX { public const int general = 0; }
    public static class LedgerCellAlignY { public const int top = 0; }
}
