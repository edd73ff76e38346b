/*
 * Waits at its start height and, when the hero is nearly in line vertically (within 32 across and
 * 192 up or down), leaps straight up, breaking tiles around itself, then falls back. Its own
 * vertical motion is integrated here: the jump sets velocity −12, gravity adds 0.375 per frame,
 * the fall speed is capped at 8, and passing below mStartPosition.Y counts as landing. Landing
 * restores idle with a 30-frame cooldown. Glitching swaps the tile weapon and lowers the landing
 * line by 64; under the ADDRESS glitch, tiles also break on every jump frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace WelveRex
{
	internal class THGlugg : THCreature
	{
		private enum GluggState
		{
			IDLE,
			JUMP
		}

		private const float ATTACK_RANGE_X = 32f;

		private const float ATTACK_RANGE_Y = 192f;

		private const float JUMP_HEIGHT = 192f;

		private const float JUMP_TIME = 32f;

		private const float MAX_FALL_SPEED = 8f;

		private const float COOLDOWN_TICKS = 30f;

		private THGlugg.GluggState mState;

		private Vector2 mStartPosition;

		private bool mRising;

		private float mJumpVelocity;

		private float mGravity;

		/// <summary>
		/// Starting at 30 makes a newly placed Glugg wait 30 frames before its first jump.
		/// </summary>
		private float mCoolDown = 30f;

		private THWeapon mWeapon;

		public THGlugg(ContentManager content, THCreatureData creatureData, Vector2 position) : base(content, creatureData, position)
		{
			this.mStartPosition = position;
			this.mSprite.PlayAnimation("GluggIdle", true);
			this.mSprite.SetPosition(position);
			// With gravity 0.375, a velocity of −12 decays to zero in 12 / 0.375 = 32 frames,
			// rising about 190 units in steps of one frame.
			this.mJumpVelocity = -12f;
			this.mGravity = 0.375f;
			this.mWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("GluggTileDestroyer");
		}

		private void DoJump()
		{
			// The sprite is flipped horizontally when the hero is to the right, and left unflipped
			// otherwise.
			Vector2 toHero = THGame.GetGameplay().GetHero().mPosition - this.mPosition;
			if (toHero.X > 0f)
			{
				this.mSprite.SetFlip(SpriteEffects.FlipHorizontally);
			}
			else
			{
				this.mSprite.SetFlip(SpriteEffects.None);
			}
			THCollidable worldCollisionBounds = this.GetWorldCollisionBounds();
			// Tiles are hit with the bounds scaled to 70% of their extents and radius, so only
			// tiles overlapping the inner part of the body break.
			worldCollisionBounds.mExtents = worldCollisionBounds.mExtents * 0.7f;
			worldCollisionBounds.mRadius = worldCollisionBounds.mRadius * 0.7f;
			this.mWeapon.DamageTilesInBounds(worldCollisionBounds);
			this.GetAdditionalSound("Roar1").Play();
			this.mSprite.PlayAnimation("GluggJump", true);
			// Negative Y is upward.
			this.mVelocity.Y = this.mJumpVelocity;
			this.mState = THGlugg.GluggState.JUMP;
			this.mRising = true;
		}

		public override void Glitch(THGlitchType glitchType)
		{
			base.Glitch(glitchType);
			this.mWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("GlitchedGluggTileDestroyer");
			this.mStartPosition.Y = this.mStartPosition.Y + 64f;
		}

		protected override void UpdateInternal(float elapsedFrames)
		{
			if (this.mIsAlive && !this.mPaused && this.mDamageStunFrames == 0f)
			{
				switch (this.mState)
				{
				case THGlugg.GluggState.IDLE:
					this.mCoolDown -= elapsedFrames;
					if (this.mCoolDown <= 0f)
					{
						this.mCoolDown = 0f;
						Vector2 toHero = THGame.GetGameplay().GetHero().mPosition - this.mPosition;
						if (Math.Abs(toHero.X) <= THGlugg.ATTACK_RANGE_X && Math.Abs(toHero.Y) <= THGlugg.ATTACK_RANGE_Y)
						{
							this.DoJump();
						}
					}
					break;
				case THGlugg.GluggState.JUMP:
					// The first frame the velocity turns downward marks the apex. Zeroing the
					// velocity there starts the fall from rest, with a new roar and the fall
					// animation.
					if (this.mRising && this.mVelocity.Y > 0f)
					{
						this.GetAdditionalSound("Roar2").Play();
						this.mSprite.PlayAnimation("GluggFall", true);
						this.mRising = false;
						this.mVelocity.Y = 0f;
					}
					this.mVelocity.Y = this.mVelocity.Y + this.mGravity * elapsedFrames;
					if (this.mVelocity.Y > THGlugg.MAX_FALL_SPEED)
					{
						this.mVelocity.Y = THGlugg.MAX_FALL_SPEED;
					}
					// The full velocity vector is applied, not only Y.
					this.mPosition += this.mVelocity * elapsedFrames;
					// Landing snaps back to the start height. After a glitch, this height is 64
					// lower than the spawn point.
					if (this.mPosition.Y > this.mStartPosition.Y)
					{
						this.mPosition.Y = this.mStartPosition.Y;
						this.mSprite.PlayAnimation("GluggIdle", true);
						this.mState = THGlugg.GluggState.IDLE;
						this.mCoolDown = THGlugg.COOLDOWN_TICKS;
					}
					if (this.IsGlitched(THGlitchType.ADDRESS))
					{
						THCollidable worldCollisionBounds = this.GetWorldCollisionBounds();
						worldCollisionBounds.mExtents = worldCollisionBounds.mExtents * 0.7f;
						worldCollisionBounds.mRadius = worldCollisionBounds.mRadius * 0.7f;
						this.mWeapon.DamageTilesInBounds(worldCollisionBounds);
					}
					break;
				}
			}
			// The base update runs after this creature's own motion, and runs even when it is
			// dead, paused or stunned.
			base.UpdateInternal(elapsedFrames);
		}
	}
}
