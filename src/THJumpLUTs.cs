/*
 * Holds a 36-entry integer table, matching NORMAL_JUMP_MAX_FRAMES of 36.
 */
namespace WelveRex
{
	class THJumpLUTs
	{
		public enum THJumpFlags
		{
			NORMAL_JUMP_MAX_FRAMES	=	36
		}

		public static int[] mTraceJumpLUT = {

			5,5,5,4,4,4,3,3,3,3,3,2,3,2,2,2,2,2,2,2,2,2,1,1,1,1,1,1,0,1,0,1,0,0,0,0,
		};
	}
}
