/*
 * Defines text alignment (left or center) and the text effect choices none, shadowed or outline.
 */
namespace WelveRex
{
	public enum THTextAlignment
	{
		Left,
		Center
	}

	internal enum THTextEffectsEnum
	{
		NONE,
		SHADOWED,
		OUTLINE,
	}
}
