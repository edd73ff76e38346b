/*
 * Fires one projectile from Muzzle0 per Fire call while alive, at a random angle, then plays the
 * fire animation and queues idle; the boss alternates its calls between two of these.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	class THSlugBellyGun : THCreature
	{
		private THWeapon mWeapon;

		public THSlugBellyGun(
			ContentManager content,
			THCreatureData creatureData,
			Vector2 position) : base(content, creatureData, position)
		{
			mSprite.PlayAnimation("SlugBellyGunIdle", true);
			mPosition = position;
			mSprite.SetPosition(position);

			mWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("SlugBellyProj");
		}

		internal void Fire()
		{
			if (mIsAlive)
			{
				// Next's upper bound is exclusive, so the angle is between -134 and -113 degrees.
				int variation = -mRandom.Next(113, 135);
				mWeapon.Fire(this, "Muzzle0", THAllegiance.FOE, MathHelper.ToRadians(variation));
				mSprite.PlayAnimation("SlugBellyGunFire", true);
				mSprite.QueueAnimation("SlugBellyGunIdle", 0);
			}
		}

		public override void CustomDraw(
			SpriteBatch spriteBatch,
			THCamera camera,
			Effect effect)
		{
			base.Draw(spriteBatch, camera, effect);
		}
	}
}
