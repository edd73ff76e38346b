using System;

namespace WelveRex
{
	/// <summary>
	/// Chain direction mode for sprite chains.
	/// </summary>
	public enum THSpriteChainType
	{
		UNIDIRECTIONAL,
		BIDIRECTIONAL
	}

	/// <summary>
	/// The values are single bits, so several can be combined with OR. NONE (0) means no bit is
	/// set, not a separate mode.
	/// </summary>
	[Flags]
	public enum THSpriteCollisionFlags
	{
		NONE				= 0,		// No collision flags.
		CAUSES_DAMAGE		= 0x1,		// Damage when collided with.
		INVULNERABLE		= 0x2,		// Cannot be damaged by other entities, but will damage other entities.
		SOLID_SURFACE		= 0x4,		// Solid surface (like a platform) - has priority over tile collision.
		/// <summary>
		/// This bit takes no part in the damage and surface bits above.
		/// </summary>
		DISABLED			= 0x8
	}
}
