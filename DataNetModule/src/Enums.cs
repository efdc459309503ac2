/*
 * Enumerations for drawn shapes, text alignment, and thumbnail line caps, orientation, shapes and
 * alignment. None sets explicit values, so each member's value is its position, counting from
 * zero.
 */
namespace DataNetModule 
{
public enum DrawMatShape
{
	Rectangle,Ellipse,Rounded
} //enum

public enum DrawTextXAlign
{
	Left,Center,Right
} //enum

public enum DrawTextYAlign
{
	Top,Center,Bottom
} //enum

public enum ThumbLineCap
{
	Flat,Round,Dot,Arrow
} //enum

public enum ThumbOrient
{
	Vertical,Horizontal
} //enum

public enum ThumbShape
{
	Rectangle,Ellipse,Rounded
} //enum

public enum ThumbXAlign
{
	Left,Center,Right
} //enum

public enum ThumbYAlign
{
	Top,Center,Bottom
} //enum

} // namespace
