/*
 * Movement directions with the explicit values 1 and 3, so the default value 0 matches neither
 * member.
 */
namespace WelveRex
{
	internal enum ZeborgMovingDirs
	{
		Left = 1,
		Right = 3
	};
}
