/*
 * Crawls along surfaces using the inherited crawler movement and fires a laser straight out from
 * the surface it clings to. The base update moves the creature first. A three-state cycle (idle,
 * attack, cooldown) then decides whether the beam fires this frame. The aim angle is eased over 8
 * frames after each change of surface, and the weapon is updated every frame with both the raw and
 * the smoothed angle. Glitching swaps in a tinted glitched laser, and the ADDRESS glitch makes the
 * creature a friend, doubles the beam time and halves the rest time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace WelveRex
{
	internal class THGill : THSnailborg
	{
		private enum THGillState
		{
			IDLE,
			ATTACK,
			COOLDOWN
		}

		private const float ATTACK_RANGE_HORIZONTAL = 64f;

		private const float ATTACK_RANGE_VERTICAL = 112f;

		/// <summary>
		/// Frames the beam stays on per attack; this is doubled to 160 under the ADDRESS glitch.
		/// </summary>
		private const float ATTACK_TICKS = 80f;

		/// <summary>
		/// Rest frames after an attack before the hero is checked again; this is halved to 30 under
		/// the ADDRESS glitch.
		/// </summary>
		private const float COOLDOWN_TICKS = 60f;

		/// <summary>
		/// Frames since the target angle last changed; the smoothed angle reaches its target once
		/// this count hits 8.
		/// </summary>
		private float mSmoothedAimingFrameCount = 8f;

		private float mStartAimingAngle;

		private float mTargetAimingAngle;

		private float mSmoothedAimingAngle;

		private float mCooldownTicks;

		private float mAttackTicks;

		private THGill.THGillState mState;

		private THCreatureLaser mWeapon;

		public THGill(ContentManager content, THCreatureData creatureData, Vector2 position, string baseName) : base(content, creatureData, position, baseName)
		{
			// Each Gill creates its own laser instance, and Shutdown shuts it down before the base
			// creature.
			this.mWeapon = (THGame.GetGameplay().GetWeaponFactory().CreateWeapon(content, "GillLaser") as THCreatureLaser);
		}

		public override void Shutdown()
		{
			this.mWeapon.Shutdown();
			base.Shutdown();
		}

		public override void Glitch(THGlitchType glitchType)
		{
			base.Glitch(glitchType);
			ContentManager content = THGame.GetGameplay().GetCurrentArea().GetContent();
			THWeaponFactory weaponFactory = THGame.GetGameplay().GetWeaponFactory();
			this.mWeapon = (weaponFactory.CreateWeapon(content, "GlitchedGillLaser") as THCreatureLaser);
			THLaser laser = this.mWeapon.mLaser;
			// The glitched beam is drawn alpha-blended and tinted light blue.
			laser.SetRenderType(THRenderType.Alpha);
			Color color = new Color(56, 176, 255);
			laser.SetColor(color);
		}

		public override THAllegiance GetAllegiance()
		{
			if (this.IsGlitched(THGlitchType.ADDRESS))
			{
				return THAllegiance.FRIEND;
			}
			return base.GetAllegiance();
		}

		protected override void UpdateInternal(float elapsedFrames)
		{
			base.UpdateInternal(elapsedFrames);
			// The base update has already run, so the surface and direction used for aiming below
			// are this frame's.
			if (this.mIsAlive && !this.mPaused && this.mDamageStunFrames == 0f)
			{
				float rangeX;
				float rangeY;
				Vector2 aimDirection;
				// Along a floor or ceiling the range box is 64 wide and 112 tall, and the beam
				// points away from the surface: up (−Y) on a floor, down on a ceiling.
				if (this.mMovingDir == SnailborgMovingDirs.Left || this.mMovingDir == SnailborgMovingDirs.Right)
				{
					rangeX = 64f;
					rangeY = 112f;
					if (this.mAttachedDir == THCollisionDirs.Bottom)
					{
						aimDirection = -Vector2.UnitY;
					}
					else
					{
						aimDirection = Vector2.UnitY;
					}
				}
				else
				{
					// On a wall the box turns to 112 wide by 64 tall, and the beam points out from
					// the wall.
					rangeX = 112f;
					rangeY = 64f;
					if (this.mAttachedDir == THCollisionDirs.Left)
					{
						aimDirection = Vector2.UnitX;
					}
					else
					{
						aimDirection = -Vector2.UnitX;
					}
				}
				bool firing = false;
				switch (this.mState)
				{
				case THGill.THGillState.IDLE:
				{
					// Range is a box of half-extents. For example, on a floor a hero offset of
					// (50, −100) is inside, since 50 < 64 and 100 < 112.
					Vector2 toHero = THGame.GetGameplay().GetHero().GetPosition() - this.mPosition;
					if (Math.Abs(toHero.X) < rangeX && Math.Abs(toHero.Y) < rangeY)
					{
						Vector2 toHeroDirection = Vector2.Normalize(toHero);
						Vector2.Normalize(this.mVelocity);
						// A non-negative dot product means the hero is on the open side of the
						// surface, so a hero behind it never starts an attack.
						if (Vector2.Dot(toHeroDirection, aimDirection) >= 0f)
						{
							firing = true;
							this.mState = THGill.THGillState.ATTACK;
							this.mAttackTicks = THGill.ATTACK_TICKS;
							if (this.IsGlitched(THGlitchType.ADDRESS))
							{
								this.mAttackTicks *= 2f;
							}
							// The fire sound plays once, on the frame the attack starts.
							if (this.mWeapon.GetFireSoundEffect() != null)
							{
								this.mWeapon.GetFireSoundEffect().Play();
							}
						}
					}
					break;
				}
				case THGill.THGillState.ATTACK:
					this.mAttackTicks -= elapsedFrames;
					// On the frame the counter runs out, firing stays false and the cooldown
					// begins.
					if (this.mAttackTicks <= 0f)
					{
						this.mAttackTicks = 0f;
						this.mState = THGill.THGillState.COOLDOWN;
						this.mCooldownTicks = THGill.COOLDOWN_TICKS;
						if (this.IsGlitched(THGlitchType.ADDRESS))
						{
							this.mCooldownTicks *= 0.5f;
						}
					}
					else
					{
						firing = true;
					}
					break;
				case THGill.THGillState.COOLDOWN:
					this.mCooldownTicks -= elapsedFrames;
					if (this.mCooldownTicks <= 0f)
					{
						this.mCooldownTicks = 0f;
						this.mState = THGill.THGillState.IDLE;
					}
					break;
				}
				Vector2 attachmentPoint = this.mSprite.GetAttachmentPoint(0);
				float aimAngle = THUtil.GetAngleFromVector(aimDirection);
				// The delta is wrapped into [−π, π] so the target turns the short way. For
				// example, with target 0 and a new aim of 3π/2, the delta is −π/2 and the target
				// becomes −π/2.
				float angleDelta = aimAngle - this.mTargetAimingAngle;
				while (angleDelta > MathHelper.Pi)
				{
					angleDelta -= MathHelper.TwoPi;
				}
				while (angleDelta < -MathHelper.Pi)
				{
					angleDelta += MathHelper.TwoPi;
				}
				aimAngle = this.mTargetAimingAngle + angleDelta;
				if (aimAngle != this.mTargetAimingAngle)
				{
					// A new target restarts the blend from the current smoothed angle, so the beam
					// does not snap partway through a turn.
					this.mStartAimingAngle = this.mSmoothedAimingAngle;
					this.mTargetAimingAngle = aimAngle;
					this.mSmoothedAimingFrameCount = 0f;
				}
				if (this.mSmoothedAimingAngle != this.mTargetAimingAngle)
				{
					this.mSmoothedAimingFrameCount += elapsedFrames;
					// At one frame per update the blend runs 1/8, 2/8 and so on, and is clamped at
					// 1 after 8 frames.
					float blend = this.mSmoothedAimingFrameCount / 8f;
					blend = MathHelper.Min(blend, 1f);
					this.mSmoothedAimingAngle = MathHelper.Lerp(this.mStartAimingAngle, this.mTargetAimingAngle, blend);
				}
				// The attachment point serves as both origin arguments, and the weapon receives
				// both the raw and the smoothed angle.
				this.mWeapon.Update(elapsedFrames, firing, this, attachmentPoint, attachmentPoint, Vector2.Zero, aimAngle, this.mSmoothedAimingAngle, SpriteEffects.None);
			}
		}

		public override void DrawWeapons(SpriteBatch spriteBatch, THCamera camera)
		{
			this.mWeapon.DrawFront(spriteBatch, camera);
		}
	}
}
