/*
 * Tile bit flags: the high bits hold flipping and the damage group, and the low bits hold tile
 * properties; a second enum lists glitch operations that apply or remove them.
 */
using System;

namespace WelveRex
{
	/// <summary>
	/// The uint base is required because 0x80000000 does not fit in an int.
	/// </summary>
	[Flags]
	internal enum THTileFlags : uint
	{
		FLAG_FLIPH = 0x80000000,
		FLAG_FLIPV = 0x40000000,
		/// <summary>
		/// 0x7000000 equals 0x4000000 | 0x2000000 | 0x1000000, so masking with it isolates the
		/// glitchable, triggerable and damageable bits.
		/// </summary>
		MASK_DAMAGE_FLAGS = 0x7000000,
		FLAG_GLITCHABLE = 0x4000000,
		FLAG_TRIGGERABLE = 0x2000000,
		FLAG_DAMAGEABLE = 0x1000000,
		FLAG_CHAIN_DESTRUCTS = 0x10,
		FLAG_FIELD = 0x80,
		FLAG_SURFACE = 0x100,
		FLAG_ALTERNATE_RENDER = 0x4,
		FLAG_PASSABLE = 0x2,
		FLAG_HIDDEN = 0x1,
	}

	public enum THTileGlitchProperties
	{
		RemovePassability,
		ApplyPassability,
		ApplyDamageable,
		RemoveDamageable,
		ApplyField,
		RemoveField,
		ApplySurface,
		RemoveSurface,
		ApplyGlitchable,
		RemoveGlitchable,
		RenderInBack,
		RenderInFront,
		Show,
		Hide
	}
}
