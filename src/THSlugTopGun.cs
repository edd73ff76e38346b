/*
 * Fires one projectile from Muzzle0 at a fixed 160 degrees while alive, then plays its fire
 * animation and queues idle; the boss calls Fire on a timed sequence, and the center gun overrides
 * it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	class THSlugTopGun : THCreature
	{
		private THWeapon mWeapon;

		public THSlugTopGun(
			ContentManager content,
			THCreatureData creatureData,
			Vector2 position) : base(content, creatureData, position)
		{
			mSprite.PlayAnimation("SlugTopGunIdle", true);
			mPosition = position;
			mSprite.SetPosition(position);

			mWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("SlugTopGunProj");
		}

		/// <summary>
		/// A dead gun ignores the call.
		/// </summary>
		public virtual void Fire()
		{
			if (mIsAlive)
			{
				mWeapon.Fire(this, "Muzzle0", THAllegiance.FOE, MathHelper.ToRadians(160));
				mSprite.PlayAnimation("SlugTopGunFire", true);
				mSprite.QueueAnimation("SlugTopGunIdle", 0);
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
