/*
 * Replaces the top gun's animations and projectile with its own; its Fire override fires the
 * center-gun shot at a fixed 160 degrees, and the boss fires it last in each volley.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	class THSlugCenterGun : THSlugTopGun
	{
		private THWeapon mWeapon;

		public THSlugCenterGun(
			ContentManager content,
			THCreatureData creatureData,
			Vector2 position) : base(content, creatureData, position)
		{
			// Overrides the idle animation that the base constructor started.
			mSprite.PlayAnimation("SlugGunCenterIdle", true);
			mPosition = position;
			mSprite.SetPosition(position);

			mWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("SlugCenterGunProj");
		}

		public override void Fire()
		{
			if (mIsAlive)
			{
				mWeapon.Fire(this, "Muzzle0", THAllegiance.FOE, MathHelper.ToRadians(160));
				mSprite.PlayAnimation("SlugGunCenterFire", true);
				mSprite.QueueAnimation("SlugGunCenterIdle", 0);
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
