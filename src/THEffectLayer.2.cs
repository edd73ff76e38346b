/*
 * Holds six slots of sprite explosions and projectiles, each with a live list and separate
 * pending-add and pending-remove lists.
 */
using System.Collections.Generic;

namespace WelveRex {
	class THEffectLayer {
		public List<List<THSpriteExplosion>> mSpriteExplosions = new List<List<THSpriteExplosion>>();
		public List<List<THSpriteExplosion>> mSpriteExplosionsToAdd = new List<List<THSpriteExplosion>>();
		public List<List<THSpriteExplosion>> mSpriteExplosionsToRemove = new List<List<THSpriteExplosion>>();

		public List<List<THProjectile>> mProjectiles = new List<List<THProjectile>>();
		public List<List<THProjectile>> mProjectilesToAdd = new List<List<THProjectile>>();
		public List<List<THProjectile>> mProjectilesToRemove = new List<List<THProjectile>>();

		public THEffectLayer() {
			// Slot indices run 0 to 5; the capacities are only starting sizes, and every list
			// grows as needed.
			for (int i = 0; i < 6; ++i) {
				mSpriteExplosions.Add(new List<THSpriteExplosion>(16));
				mSpriteExplosionsToAdd.Add(new List<THSpriteExplosion>(16));
				mSpriteExplosionsToRemove.Add(new List<THSpriteExplosion>(16));

				mProjectiles.Add(new List<THProjectile>(32));
				mProjectilesToAdd.Add(new List<THProjectile>(8));
				mProjectilesToRemove.Add(new List<THProjectile>(8));
			}
		}
	}
}
