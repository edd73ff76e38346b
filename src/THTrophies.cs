/*
 * 29 trophy identifiers valued 0 to 28 in declaration order; inserting or reordering members
 * shifts every later value.
 */
using THLib;

namespace WelveRex
{
	internal enum THTrophies
	{
		Xedur,
		Telal,
		Uruku,
		GirTab,
		Hallucination,
		Clone,
		Ukhu,
		Sentinel,
		Athetos,
		Items100,
		Map100,
		Overclocked,
		Weapons100,
		Tools100,
		Health100,
		Notes100,
		MostlyInvincible,
		Speedrunner,
		Hard,
		Hack,
		Hacker,
		Power100,
		LowPercent,
		SecretWorld,
		Pacifist,
		BubbleBreaker,
		BrickBreaker,
		Cryptologist,
		Mercy
	};
}
