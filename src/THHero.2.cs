/*
 * Runs a player-controlled character: its input, equipped weapon and tool, aiming and facing,
 * surface and water effects, breath, and riding on creatures. UpdateInternal is the per-frame
 * driver. It records a last known good position, plays low-health beeps, carries the hero along
 * with a ground creature, calls the base update and applies any pending dismount or mount. It then
 * derives surface effects and drowning from the tile map, snaps the hero back when it leaves the
 * area or ends up inside a solid tile, and smooths the aim. SetGroundCreature only marks a change
 * through mGroundCreatureDirty, and UpdateInternal acts on it later. mPushVector collects weapon
 * push-back in UpdateWeaponInputAndTriggers and is cleared at the end of UpdateInternal.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace WelveRex
{
internal class THHero : THCharacter
{
	/// <summary>
	/// Gates the last-known-good tracking, automapping, low-health beeps, drowning and the
	/// snap-back in UpdateInternal.
	/// </summary>
	private bool mIsActiveHero;

	public THSaveData mSaveData;

	public THWeapon mCurrentWeapon;

	public THWeapon mCurrentTool;

	protected List<THWeapon> mWeapons;

	protected List<THWeapon> mTools;

	protected THCreature mGroundCreature;

	protected THCreature mPreviousGroundCreature;

	/// <summary>
	/// Set by SetGroundCreature and cleared in UpdateInternal after the dismount and mount
	/// callbacks have run.
	/// </summary>
	private bool mGroundCreatureDirty;

	/// <summary>
	/// Hero position minus ground creature position, rounded to whole pixels, so a rider stays
	/// locked to the creature.
	/// </summary>
	private Vector2 mGroundCreatureDelta = Vector2.Zero;

	protected THCreature mSwallowCreature;

	protected Vector2 mSwallowCreatureDelta = Vector2.Zero;

	public THFacingDirs mLastFacing;

	public THFacingDirs mMovingDir;

	/// <summary>
	/// Holds the new facing only on frames where facing changed, and None on every other frame.
	/// </summary>
	public THFacingDirs mNewFacing;

	public THInput mInput;

	protected THInput mInputOverride;

	protected float mAimingAngle;

	protected float mStartAimingAngle;

	protected float mTargetAimingAngle;

	/// <summary>
	/// Eased aim angle, interpolated from mStartAimingAngle toward mTargetAimingAngle over 8 frames
	/// counted by mSmoothedAimingFrameCount.
	/// </summary>
	protected float mSmoothedAimingAngle;

	protected float mSmoothedAimingFrameCount;

	protected SpriteEffects mAimingFlip;

	protected THAimingDirs mAimingDir = THAimingDirs.H;

	protected THAimingDirs mLastAimingDir = THAimingDirs.H;

	protected Vector2 mMuzzlePos;

	protected Vector2 mStartMuzzleOffset;

	protected Vector2 mTargetMuzzleOffset;

	/// <summary>
	/// Eased muzzle attachment offset, interpolated over 8 frames like the aim angle.
	/// </summary>
	protected Vector2 mSmoothedMuzzleOffset;

	protected Vector2 mSmoothedMuzzlePos;

	protected float mSmoothedMuzzleFrameCount;

	public bool mFiredWeaponThisFrame;

	public bool mFiredToolThisFrame;

	/// <summary>
	/// Cool-downs and invincibility count down in frames in UpdateCoolDownAndInvincibility.
	/// </summary>
	protected float mWeaponCoolDown;

	protected float mToolCoolDown;

	protected float mInvincibilityFrames;

	public THSoundEffect mJumpSound;

	public THSoundEffect mLandSound;

	public THSoundEffect mWoundSound;

	public THSoundEffect mDeathSound;

	protected THSurfaceEffect mDefaultSurfaceEffect;

	protected THSurfaceEffect mCurrentSurfaceEffect;

	protected bool mGroundCrumbled;

	/// <summary>
	/// Beeps played since health fell below 20 percent. It drives the volume fade and resets once
	/// health recovers.
	/// </summary>
	protected int mLowHealthBeepCount;

	protected string mCurrentRoomName;

	protected string mCurrentAreaName;

	protected bool mCanBreathe = true;

	/// <summary>
	/// Full breath is 600. Losing 15 per 60 submerged frames gives 40 drops, or 2400 frames, before
	/// health starts to drain.
	/// </summary>
	protected int mBreathPoints = 600;

	protected float mDrowningFrames = 60f;

	/// <summary>
	/// Updated only while the active hero fits inside the area and touches no solid tile. It is the
	/// target of the snap-back.
	/// </summary>
	public Vector2 mLastKnownGoodPosition;

	public THHero(ContentManager content, Vector2 position, THSaveData saveData)
		: base(position)
	{
		mSaveData = saveData;
		mAllegiance = THAllegiance.FRIEND;
		mInput = new THInput(THGame.mGame.GetSettingsData());
		// Starts the hero's own input from the game input's current state.
		mInput.CopyStateFrom(THGame.mGame.mInput);
		SetFacing(THFacingDirs.Right);
		mLastFacing = THFacingDirs.Right;
		mMovingDir = THFacingDirs.None;
		mAimingDir = THAimingDirs.H;
		mLastAimingDir = THAimingDirs.H;
		mDefaultSurfaceEffect = THGame.GetGameplay().GetEffectsManager().GetSurfaceEffect("TraceDefault");
		mCurrentSurfaceEffect = mDefaultSurfaceEffect;
		mInvincibilityFrames = 0f;
		mHitPoints = -1;
		mMaxHitPoints = -1;
		mMaxDamageStunFrames = 8f;
		mMaxDamageFlashFrames = 87f;
		mLastKnownGoodPosition = position;
	}

	/// <summary>
	/// Builds a new aiming sprite from the packed XML. When replacing one, it copies animation,
	/// queued animation, frame, flip, aim and camera offset, so the swap shows no visual jump.
	/// </summary>
	internal void InitializeSprite(ContentManager content, string rootName, string colorScheme)
	{
		THAimingSprite sprite = new THAimingSprite(content, "Content/Art/Sprites/Packed/" + rootName + ".xml", colorScheme);
		if (mSprite != null)
		{
			sprite.PlayAnimation(mSprite.GetCurrentAnimationName(), true);
			sprite.SetFlip(mSprite.GetFlip());
			sprite.SetAiming(((THAimingSprite)mSprite).GetAiming());
			sprite.QueueAnimation(mSprite.GetQueuedAnimationName(), mSprite.GetQueuedAnimationFrame());
			sprite.SetFrameIndex(mSprite.GetFrameIndex());
			sprite.SetCameraFollowOffset(mSprite.GetCameraFollowOffset());
		}
		else
		{
			sprite.SetFlip(SpriteEffects.None);
			sprite.SetAiming(mAimingDir);
		}
		sprite.SetPosition(mPosition);
		// The camera check must run before mSprite is replaced, because it compares against the
		// old sprite.
		if (THGame.GetGameplay().GetCamera().GetFollowSprite() == mSprite)
		{
			THGame.GetGameplay().GetCamera().Follow(sprite, false);
		}
		mSprite = sprite;
	}

	internal void RecordCurrentRoom(string room, string area)
	{
		mCurrentRoomName = room;
		mCurrentAreaName = area;
	}

	public string GetCurrentRoomName()
	{
		return mCurrentRoomName;
	}

	public string GetCurrentAreaName()
	{
		return mCurrentAreaName;
	}

	/// <summary>
	/// Records the item in both the save and the settings data. Weapons become current and take the
	/// first empty of 10 quick-select slots; if all 10 are filled, no slot is assigned.
	/// </summary>
	public virtual void AcquireItem(THItemRecord item)
	{
		mSaveData.AcquireItem(item);
		THGame.mGame.GetSettingsData().AcquireItem(item);
		if (item.mType == THItemType.WEAPON)
		{
			THGame.mGame.GetCurrentSave().SetCurrentWeapon(item.mName);
			for (int i = 0; i < 10; i++)
			{
				if (string.IsNullOrEmpty(mSaveData.GetWeaponQuickSelect(i)))
				{
					mSaveData.SetWeaponQuickSelect(i, item.mName);
					break;
				}
			}
		}
		else if (item.mType == THItemType.TOOL)
		{
			THGame.mGame.GetCurrentSave().SetCurrentTool(item.mName);
		}
		// Both the trace and the drone rebuild their inventories, whichever hero picked the item
		// up.
		THGame.GetGameplay().GetTrace().RebuildInventory();
		THGame.GetGameplay().GetDrone().RebuildInventory();
	}

	public virtual void RebuildInventory()
	{
	}

	public bool GetIsActiveHero()
	{
		return mIsActiveHero;
	}

	internal void SetActiveHero(bool onoff)
	{
		mIsActiveHero = onoff;
	}

	/// <summary>
	/// The old weapon is unequipped first. If the factory returns null, the hero is left with no
	/// weapon.
	/// </summary>
	internal void SetCurrentWeapon(string name)
	{
		if (mCurrentWeapon != null)
		{
			mCurrentWeapon.Unequip();
		}
		mCurrentWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon(name);
		if (mCurrentWeapon != null)
		{
			mCurrentWeapon.Equip();
		}
	}

	internal void SetCurrentTool(string name)
	{
		THWeapon tool = THGame.GetGameplay().GetWeaponFactory().GetWeapon(name);
		SetCurrentTool(tool);
	}

	/// <summary>
	/// A null tool is ignored and the current tool stays equipped, unlike SetCurrentWeapon, which
	/// accepts null.
	/// </summary>
	internal void SetCurrentTool(THWeapon tool)
	{
		if (tool != null)
		{
			if (mCurrentTool != null)
			{
				mCurrentTool.Unequip();
			}
			mCurrentTool = tool;
			if (mCurrentTool != null)
			{
				mCurrentTool.Equip();
			}
		}
	}

	public THInput GetInput()
	{
		return mInput;
	}

	internal void SetInputOverride(THInput input)
	{
		mInputOverride = input;
	}

	public THInput GetInputOverride()
	{
		return mInputOverride;
	}

	/// <summary>
	/// Pausing also clears the input, so actions held at pause time are dropped.
	/// </summary>
	public override void SetInputPaused(bool onoff)
	{
		mInput.SetPaused(onoff);
		if (onoff)
		{
			mInput.Clear();
		}
	}

	/// <summary>
	/// Only records the change. If it changes twice before UpdateInternal runs (A to B to C), the
	/// previous creature is B, so A gets no dismount call.
	/// </summary>
	internal void SetGroundCreature(THCreature creature)
	{
		if (mGroundCreature != creature)
		{
			mPreviousGroundCreature = mGroundCreature;
			mGroundCreature = creature;
			mGroundCreatureDirty = true;
		}
	}

	public THCreature GetGroundCreature()
	{
		return mGroundCreature;
	}

	/// <summary>
	/// Stores the offset from the creature and turns on camera smoothing at 30 if it was off.
	/// Releasing asks the camera to phase smoothing out gradually.
	/// </summary>
	internal void SetSwallowCreature(THCreature creature)
	{
		mSwallowCreature = creature;
		if (creature != null)
		{
			mSwallowCreatureDelta = mPosition - creature.GetPosition();
			if (THGame.GetGameplay().GetCamera().GetPositionSmoothing() == 0f)
			{
				THGame.GetGameplay().GetCamera().SetPositionSmoothing(30f);
			}
		}
		else
		{
			THGame.GetGameplay().GetCamera().SetGradualDisablePositionSmooth(true);
		}
	}

	public bool GetGroundCrumbled()
	{
		return mGroundCrumbled;
	}

	public override bool GetInputPaused()
	{
		return mInput.GetPaused();
	}

	public virtual float GetGravity()
	{
		return 0f;
	}

	public virtual float GetJumpReleaseGravity()
	{
		return 0f;
	}

	public virtual float GetInitialJumpVelocity()
	{
		return 0f;
	}

	public THWeapon GetCurrentWeapon()
	{
		return mCurrentWeapon;
	}

	public THWeapon GetCurrentTool()
	{
		return mCurrentTool;
	}

	public virtual Vector2 GetNosePosition()
	{
		return mPosition;
	}

	/// <summary>
	/// The new effect is started before the old one is ended. When the effect is unchanged, only
	/// the assignment happens, so a repeated call does not restart it. A changed effect must be
	/// non-null.
	/// </summary>
	internal void SetSurfaceEffect(THSurfaceEffect effect, Vector2 position, Vector2 velocity)
	{
		if (effect != mCurrentSurfaceEffect)
		{
			effect.Start(position, velocity);
			if (mCurrentSurfaceEffect != null)
			{
				mCurrentSurfaceEffect.End(position, velocity);
			}
		}
		mCurrentSurfaceEffect = effect;
	}

	public THSurfaceEffect GetCurrentSurfaceEffect()
	{
		return mCurrentSurfaceEffect;
	}

	/// <summary>
	/// Re-derives the surface effect, breathing and crumbling from scratch on each call. Field
	/// tiles overlapping the collision shape take priority. Only if none applies is a one-pixel
	/// strip under the feet checked for surface tiles.
	/// </summary>
	internal void ComputeFieldEffects(THRoom room, THTileMap tileMap)
	{
		if (mSprite == null)
		{
			return;
		}
		mGroundCrumbled = false;
		mCanBreathe = true;
		THCollidable worldCollisionBounds = mSprite.GetWorldCollisionBounds();
		RectangleF bounds = worldCollisionBounds.CreateBoundingRect();
		THTileMapTile[] tiles = tileMap.GetTiles();
		int widthTiles = tileMap.mWidthTiles;
		tileMap.GetTileRange(bounds, out var minX, out var maxX, out var minY, out var maxY);
		THSurfaceEffect surfaceEffect = mDefaultSurfaceEffect;
		// Row-major scan, so the last matching field tile wins. A drowning effect blocks breathing
		// only when the nose point lies inside that tile.
		for (int y = minY; y <= maxY; y++)
		{
			for (int x = minX; x <= maxX; x++)
			{
				int index = y * widthTiles + x;
				if (tiles[index].GetIsField() && tiles[index].mCollisionShape == THTileCollisionShape.SQUARE && worldCollisionBounds.ComputeIntersection(tiles[index].mBounds))
				{
					THTileProperties properties = tiles[index].GetProperties();
					if (properties.mSurfaceEffect != null)
					{
						surfaceEffect = properties.mSurfaceEffect;
						if (surfaceEffect.GetCanDrown() && tiles[index].mBounds.Contains(GetNosePosition()))
						{
							mCanBreathe = false;
						}
					}
				}
			}
		}
		if (surfaceEffect == mDefaultSurfaceEffect)
		{
			// Narrows the rect to a one-pixel strip starting at the bottom of the collision
			// bounds.
			bounds.Y = bounds.Bottom;
			bounds.Height = 1f;
			// Integer division after ceiling. A bottom of 47.3 becomes 48, which gives tile row 3.
			// It is then clamped into the map.
			int tileY = (int)Math.Ceiling(bounds.Y) / 16;
			tileY = THUtil.ClampTile(tileY, 0, tileMap.mHeightTiles - 1);
			for (int x = minX; x <= maxX; x++)
			{
				int index = tileY * widthTiles + x;
				if (tiles[index].GetIsSurface() && tiles[index].mCollisionShape == THTileCollisionShape.SQUARE && bounds.Intersects(tiles[index].mBounds))
				{
					THTileProperties properties2 = tiles[index].GetProperties();
					if (properties2.mSurfaceEffect != null)
					{
						// Touch-destructible tiles crumble once and set mGroundCrumbled, but never
						// become the current effect.
						if (properties2.mSurfaceEffect.GetDestructsOnTouch())
						{
							if (properties2.mType == THMapObjectType.Damageable)
							{
								THDamageableTile damageableTile = room.GetDamageableTile(index);
								if (!damageableTile.IsDestructed())
								{
									damageableTile.Destruct();
									mGroundCrumbled = true;
								}
							}
						}
						else
						{
							surfaceEffect = properties2.mSurfaceEffect;
						}
					}
				}
			}
		}
		SetSurfaceEffect(surfaceEffect, mPosition, mVelocity);
	}

	public override void GetAimingAngleAndFlip(out float angle, out SpriteEffects flip)
	{
		angle = mAimingAngle;
		flip = mAimingFlip;
	}

	public Vector2 GetAimingAngle()
	{
		return THUtil.GetVectorFromAngle(mAimingAngle);
	}

	public override void Die()
	{
		mIsAlive = false;
		mInvincibilityFrames = 0f;
		_ = mSprite.GetWorldCollisionBounds().mCenter;
	}

	/// <summary>
	/// Firing needs all of these: alive, unpaused, input unpaused, not stunned, a weapon and state
	/// that allow it, no tool firing or fired this frame, and no weapon cool-down left.
	/// </summary>
	public virtual bool CanFire()
	{
		if (mIsAlive && !mPaused && !GetInputPaused() && mDamageStunFrames == 0f && mCurrentWeapon != null && mCurrentWeapon.CanFire() && mCurrentState.CanFire() && (mCurrentTool == null || !mCurrentTool.IsFiring()) && !mFiredToolThisFrame && !(mWeaponCoolDown > 0f))
		{
			return true;
		}
		return false;
	}

	public virtual bool CanUseTool()
	{
		return false;
	}

	/// <summary>
	/// Does not check CanFire. It fires from the Muzzle0 attachment at the current aim angle and
	/// starts the weapon's cool-down.
	/// </summary>
	public bool FireWeapon()
	{
		if (mCurrentWeapon != null)
		{
			mCurrentWeapon.Fire(this, "Muzzle0", mAllegiance, mAimingAngle);
			mWeaponCoolDown = mCurrentWeapon.GetCoolDown();
			return true;
		}
		return false;
	}

	public bool FireTool()
	{
		if (mCurrentTool != null)
		{
			mCurrentTool.Fire(this, "Muzzle0", mAllegiance, mAimingAngle);
			mToolCoolDown = mCurrentTool.GetCoolDown();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Respects invincibility but grants none, and sets no stun and plays no sound. The drowning
	/// code uses it for repeated damage.
	/// </summary>
	public virtual THDamageResult LeechDamage(int damage)
	{
		if (mIsAlive && mInvincibilityFrames <= 0f)
		{
			SubtractHitPoints(damage);
			if (GetHitPoints() <= 0)
			{
				BeginDeath();
				return THDamageResult.DIED;
			}
			SetDamageFlashFrames(mMaxDamageFlashFrames);
			return THDamageResult.WOUNDED;
		}
		return THDamageResult.NONE;
	}

	public int GetBreathPoints()
	{
		return mBreathPoints;
	}

	public int GetMaxBreathPoints()
	{
		return 600;
	}

	/// <summary>
	/// A hit grants 75 invincibility frames. A survivor gets mMaxDamageFlashFrames of flashing and
	/// a stun, which overrides the first flash value. A fatal hit keeps the 75-frame flash.
	/// mWoundSound must be set.
	/// </summary>
	public override THDamageResult TakeDamage(THWeapon weapon, THCharacter attacker, ref THCollisionResults collisionResults)
	{
		if (mIsAlive && mInvincibilityFrames <= 0f)
		{
			mInvincibilityFrames = 75f;
			SetDamageFlashFrames(75f);
			mSprite.SetFacing(mFacing);
			mWoundSound.Play();
			SubtractHitPoints(weapon.GetDamage());
			if (GetHitPoints() <= 0)
			{
				BeginDeath();
				return THDamageResult.DIED;
			}
			mDamageStunFrames = mMaxDamageStunFrames;
			SetDamageFlashFrames(mMaxDamageFlashFrames);
			return THDamageResult.WOUNDED;
		}
		return THDamageResult.NONE;
	}

	public THAimingDirs GetAimingDir()
	{
		return mAimingDir;
	}

	public Vector2 GetMuzzlePos()
	{
		return mMuzzlePos;
	}

	/// <summary>
	/// Rounds the offset to whole pixels and snaps the hero onto it. For example, an offset of
	/// (3.4, -20.6) becomes (3, -21).
	/// </summary>
	public virtual void OnCreatureMount(THCreature creature)
	{
		creature.OnHeroMount(this);
		mGroundCreatureDelta = mPosition - creature.GetPosition();
		mGroundCreatureDelta.X = (float)Math.Round(mGroundCreatureDelta.X);
		mGroundCreatureDelta.Y = (float)Math.Round(mGroundCreatureDelta.Y);
		mPosition = creature.GetPosition() + mGroundCreatureDelta;
	}

	public virtual void OnCreatureDismount(THCreature creature)
	{
		creature.OnHeroDismount(this);
	}

	/// <summary>
	/// A nonzero state override wins. Otherwise, horizontal input combined with Up or Down gives a
	/// diagonal aim, with Up checked before Down. No direction gives H.
	/// </summary>
	public virtual void UpdateAimingDir(float elapsedFrames)
	{
		if (mCurrentState.GetAimingDirOverride() != 0)
		{
			mAimingDir = mCurrentState.GetAimingDirOverride();
		}
		else if (mInput.ActionDown(THInputActions.Left) || mInput.ActionDown(THInputActions.Right))
		{
			if (mInput.ActionDown(THInputActions.Up))
			{
				mAimingDir = THAimingDirs.UH;
			}
			else if (mInput.ActionDown(THInputActions.Down))
			{
				mAimingDir = THAimingDirs.DH;
			}
			else
			{
				mAimingDir = THAimingDirs.H;
			}
		}
		else if (mInput.ActionDown(THInputActions.Up))
		{
			mAimingDir = THAimingDirs.U;
		}
		else if (mInput.ActionDown(THInputActions.Down))
		{
			mAimingDir = THAimingDirs.D;
		}
		else
		{
			mAimingDir = THAimingDirs.H;
		}
	}

	/// <summary>
	/// Computes the raw angle and muzzle position, then eases the displayed aim toward them over 8
	/// frames.
	/// </summary>
	internal void UpdateAimingAngle(float elapsedFrames)
	{
		ComputeAimingAngleAndFlip(out mAimingAngle, out mAimingFlip);
		Vector2 attachmentOffset = ((THSprite)mSprite).GetAttachmentOffset("Muzzle0");
		mMuzzlePos = mSprite.GetPosition() + attachmentOffset;
		// Shifts the raw angle by a full turn so the ease takes the short way. With a target of
		// 3.0 and a raw angle of -3.0, the difference of -6.0 moves the raw angle to about 3.28, a
		// 0.28 ease.
		float angleDelta = mAimingAngle - mTargetAimingAngle;
		if (angleDelta > (float)Math.PI)
		{
			mAimingAngle -= 6.28318548f;
		}
		else if (angleDelta < (float)(-Math.PI))
		{
			mAimingAngle += 6.28318548f;
		}
		if (mAimingAngle != mTargetAimingAngle)
		{
			// Gaps of pi or more are not eased; the smoothed angle jumps there immediately.
			if (Math.Abs(mAimingAngle - mTargetAimingAngle) >= (float)Math.PI)
			{
				mTargetAimingAngle = mAimingAngle;
				mSmoothedAimingAngle = mAimingAngle;
			}
			else
			{
				// A new ease starts from the current smoothed angle, so retargeting mid-ease does
				// not jump.
				mStartAimingAngle = mSmoothedAimingAngle;
				mTargetAimingAngle = mAimingAngle;
				mSmoothedAimingFrameCount = 0f;
			}
		}
		if (attachmentOffset != mTargetMuzzleOffset)
		{
			mStartMuzzleOffset = mSmoothedMuzzleOffset;
			mTargetMuzzleOffset = attachmentOffset;
			mSmoothedMuzzleFrameCount = 0f;
		}
		if (mSmoothedAimingAngle != mTargetAimingAngle)
		{
			mSmoothedAimingFrameCount += elapsedFrames;
			float amount = mSmoothedAimingFrameCount / 8f;
			amount = MathHelper.Min(amount, 1f);
			mSmoothedAimingAngle = MathHelper.Lerp(mStartAimingAngle, mTargetAimingAngle, amount);
		}
		if (mSmoothedMuzzleOffset != mTargetMuzzleOffset)
		{
			mSmoothedMuzzleFrameCount += elapsedFrames;
			float amount2 = mSmoothedMuzzleFrameCount / 8f;
			amount2 = MathHelper.Min(amount2, 1f);
			mSmoothedMuzzleOffset = Vector2.Lerp(mStartMuzzleOffset, mTargetMuzzleOffset, amount2);
		}
		mSmoothedMuzzlePos = mSprite.GetPosition() + mSmoothedMuzzleOffset;
	}

	public THAimingDirs GetLastAimingDir()
	{
		return mLastAimingDir;
	}

	/// <summary>
	/// Last facing and aim are saved first so the changes can be detected below. A dead or stunned
	/// hero keeps its facing, stops moving and skips the aim update.
	/// </summary>
	protected void UpdateAimingAndFacing(float elapsedFrames)
	{
		mLastFacing = mFacing;
		mLastAimingDir = mAimingDir;
		if (!mIsAlive || mDamageStunFrames > 0f)
		{
			mMovingDir = THFacingDirs.None;
			return;
		}
		// A newly pressed direction beats a held one. If both Left and Right are held with neither
		// newly pressed, mMovingDir keeps last frame's value.
		if (mInput.ActionDepressed(THInputActions.Right))
		{
			SetFacing(THFacingDirs.Right);
			mMovingDir = THFacingDirs.Right;
		}
		else if (mInput.ActionDepressed(THInputActions.Left))
		{
			SetFacing(THFacingDirs.Left);
			mMovingDir = THFacingDirs.Left;
		}
		else if (mInput.ActionDown(THInputActions.Right))
		{
			if (!mInput.ActionDown(THInputActions.Left))
			{
				mMovingDir = THFacingDirs.Right;
				SetFacing(THFacingDirs.Right);
			}
		}
		else if (mInput.ActionDown(THInputActions.Left))
		{
			mMovingDir = THFacingDirs.Left;
			SetFacing(THFacingDirs.Left);
		}
		else
		{
			mMovingDir = THFacingDirs.None;
		}
		if (mLastFacing != mFacing)
		{
			mNewFacing = mFacing;
			// A rustle from the current surface effect plays on each change of facing.
			mCurrentSurfaceEffect.PlayRustle();
		}
		else
		{
			mNewFacing = THFacingDirs.None;
		}
		mSprite.SetFacing(mFacing);
		UpdateAimingDir(elapsedFrames);
		((THAimingSprite)mSprite).SetAiming(mAimingDir);
	}

	protected void UpdateCoolDownAndInvincibility(float elapsedFrames)
	{
		if (mWeaponCoolDown > 0f)
		{
			mWeaponCoolDown = Math.Max(0f, mWeaponCoolDown - elapsedFrames);
		}
		if (mToolCoolDown > 0f)
		{
			mToolCoolDown = Math.Max(0f, mToolCoolDown - elapsedFrames);
		}
		// Invincibility may go slightly negative for one call before it is reset to 0. The checks
		// elsewhere use <= 0, so this has no effect.
		if (mInvincibilityFrames > 0f)
		{
			mInvincibilityFrames -= elapsedFrames;
		}
		else
		{
			mInvincibilityFrames = 0f;
		}
		if (mDamageFlashFrames > 0f)
		{
			// Visibility alternates each frame while flashing. At 4.3 flash frames the phase is
			// 0.3 and the sprite shows; at 5.5 the phase is 1.5 and it hides.
			float flashPhase = mDamageFlashFrames % 2f;
			mSprite.SetVisible(flashPhase < 1f);
		}
		else
		{
			mSprite.SetVisible(true);
		}
	}

	protected virtual void UpdateUIInput()
	{
	}

	public virtual bool TryingToUseTool()
	{
		return false;
	}

	/// <summary>
	/// Sets this frame's fire flags. The weapon takes priority over the tool, and a refused tool
	/// plays an invalid sound only for a drone gun. While unpaused, push-back from both items is
	/// added and trigger regions are checked.
	/// </summary>
	internal void UpdateWeaponInputAndTriggers()
	{
		mFiredWeaponThisFrame = false;
		mFiredToolThisFrame = false;
		if (mPaused || mInput.GetPaused())
		{
			return;
		}
		if (mInput.ActionDepressed(THInputActions.Fire) && CanFire())
		{
			mFiredWeaponThisFrame = true;
		}
		else if (TryingToUseTool())
		{
			if (CanUseTool())
			{
				mFiredToolThisFrame = true;
			}
			else if (mCurrentTool is THDroneGun)
			{
				THGame.mGame.mAudio.mGenericInvalidSound.Play();
			}
		}
		// Push-back is added every unpaused frame, not only when firing.
		if (mCurrentWeapon != null)
		{
			mPushVector += mCurrentWeapon.GetPushBack();
		}
		if (mCurrentTool != null)
		{
			mPushVector += mCurrentTool.GetPushBack();
		}
		THGame.GetGameplay().GetCurrentRoom().CheckTriggerRegions(this);
	}

	protected override void UpdateInternal(float elapsedFrames)
	{
		THRoom current = THGame.GetGameplay().GetCurrentRoom();
		THAreaMap areaMap = current.GetAreaMap();
		if (GetIsActiveHero())
		{
			THCollidable worldCollisionBounds = GetWorldCollisionBounds();
			RectangleF bounds = worldCollisionBounds.CreateBoundingRect();
			Microsoft.Xna.Framework.Rectangle pixelBounds = areaMap.GetPixelBounds();
			// The position counts as good only when the bounds fit entirely inside the area and
			// collide with no tile.
			if (pixelBounds.Contains((Microsoft.Xna.Framework.Rectangle)bounds) && !THRectanglePhysics.ComputeStaticCollidableToTileCollision(areaMap.GetTileMap(), worldCollisionBounds))
			{
				mLastKnownGoodPosition = mPosition;
			}
			THGame.mGame.GetCurrentSave().AutomapPosition(mPosition);
			if (!mPaused && !mInput.GetPaused())
			{
				// Entering the secret world only refreshes the sprite and skips the rest of the
				// update for this frame.
				if (areaMap.EnteredSecretWorld(this))
				{
					mSprite.SetPosition(mPosition);
					if (!mPaused)
					{
						mSprite.Update(elapsedFrames);
					}
					return;
				}
				THGame.GetGameplay().GetCurrentRoom().UpdateCameraBoundsAgainst(mSprite);
				float healthRatio = (float)GetHitPoints() / (float)GetMaxHitPoints();
				if (healthRatio < 0.2f)
				{
					float lowHealthMultiplier = 1f;
					THTrackListing currentTrack = THGame.mGame.mAudio.GetCurrentTrack();
					if (currentTrack != null)
					{
						lowHealthMultiplier = currentTrack.mLowHealthMultiplier;
					}
					// Beats are counted in quarters, scaled by the track's multiplier. At a
					// multiplier of 1, a beat going from 2.4 to 2.6 moves the count from 9 to 10.
					// That count is even and has advanced, so a beep plays.
					int lastBeat = (int)(THGame.mGame.mAudio.GetLastBeatCount() * 4f * lowHealthMultiplier);
					int beat = (int)(THGame.mGame.mAudio.GetBeatCount() * 4f * lowHealthMultiplier);
					if ((beat & 1) == 0 && beat > lastBeat)
					{
						float amount = 1f;
						// Beeps 0 to 8 play at full volume, then fade. Count 12 gives 0.5, which
						// lerps to 0.665, and count 16 or more gives 0.33.
						if (mLowHealthBeepCount > 8)
						{
							amount = 1f - (float)(mLowHealthBeepCount - 8) / 8f;
						}
						amount = MathHelper.Clamp(amount, 0f, 1f);
						amount = MathHelper.Lerp(0.33f, 1f, amount);
						THGame.mGame.mAudio.mLowHealthBeepSound.SetVolume(amount);
						THGame.mGame.mAudio.mLowHealthBeepSound.Play();
						mLowHealthBeepCount++;
					}
				}
				else
				{
					mLowHealthBeepCount = 0;
				}
			}
		}
		if (mGroundCreature != null)
		{
			Vector2 creaturePosition = mGroundCreature.GetPosition();
			Vector2 creatureMovement = creaturePosition - mGroundCreature.GetLastPosition();
			// The hero moves by the creature's motion since last frame. A leftover offset within
			// 0.5 of the stored delta snaps back to it; otherwise the hero has moved on the
			// creature and a new rounded delta is kept.
			mPosition += creatureMovement;
			Vector2 heroOffset = mPosition - creaturePosition;
			if (THUtil.IsEqualVector2(heroOffset, mGroundCreatureDelta, 0.5f))
			{
				heroOffset = mGroundCreatureDelta;
				mPosition = creaturePosition + mGroundCreatureDelta;
			}
			else
			{
				mGroundCreatureDelta = heroOffset;
				mGroundCreatureDelta.X = (float)Math.Round(mGroundCreatureDelta.X);
				mGroundCreatureDelta.Y = (float)Math.Round(mGroundCreatureDelta.Y);
			}
			THCollidable creatureCollisionBounds = mGroundCreature.GetWorldCollisionBounds();
			RectangleF creatureBounds = creatureCollisionBounds.CreateBoundingRect();
			// The hero's Y is pinned to the top of the creature's collision rect.
			mPosition.Y = creatureBounds.Top;
			mSprite.SetPosition(mPosition);
		}
		base.UpdateInternal(elapsedFrames);
		// Pending changes are applied after the base update, dismount before mount.
		if (mGroundCreatureDirty)
		{
			if (mPreviousGroundCreature != null)
			{
				OnCreatureDismount(mPreviousGroundCreature);
				mPreviousGroundCreature = null;
			}
			if (mGroundCreature != null)
			{
				OnCreatureMount(mGroundCreature);
			}
			mGroundCreatureDirty = false;
		}
		mSprite.SetPosition(mPosition);
		ComputeFieldEffects(current, areaMap.GetTileMap());
		if (mIsAlive && !mIsDying)
		{
			if (!mCanBreathe)
			{
				// Only the active THTrace loses breath: 15 points every 60 frames. When breath is
				// empty, each 60 frames leeches 200 hit points instead.
				if (mIsActiveHero && this is THTrace)
				{
					mDrowningFrames -= elapsedFrames;
					if (mDrowningFrames <= 0f)
					{
						mDrowningFrames += 60f;
						if (mBreathPoints > 0)
						{
							mBreathPoints -= 15;
							THGame.mGame.mAudio.mBreathMeterSound.Play();
						}
						else
						{
							mBreathPoints = 0;
							THDamageResult damageResult = LeechDamage(200);
							if ((damageResult == THDamageResult.WOUNDED || damageResult == THDamageResult.DIED) && mWoundSound != null)
							{
								mWoundSound.Play();
							}
						}
					}
				}
			}
			else
			{
				// Breathing refills breath and resets the drowning timer at once.
				mBreathPoints = 600;
				mDrowningFrames = 60f;
			}
			mCurrentSurfaceEffect.Update(this, elapsedFrames);
			if (mVelocity != Vector2.Zero)
			{
				mCurrentSurfaceEffect.UpdateMovement(elapsedFrames);
			}
		}
		if (mPaused)
		{
			((THAimingSprite)mSprite).SetAiming(mLastAimingDir);
		}
		else if (GetIsActiveHero())
		{
			THCollidable collisionBounds = GetWorldCollisionBounds();
			RectangleF heroBounds = collisionBounds.CreateBoundingRect();
			// Leaving the area, or having the collision center inside a solid tile, returns the
			// hero to the last known good position.
			if (!areaMap.GetPixelBounds().Contains((Microsoft.Xna.Framework.Rectangle)heroBounds))
			{
				SetPosition(mLastKnownGoodPosition);
			}
			else if (THPhysics.ComputePointCollision(collisionBounds.GetCenter(), areaMap.GetTileMap(), out var _))
			{
				SetPosition(mLastKnownGoodPosition);
			}
		}
		UpdateAimingAngle(elapsedFrames);
		// Clears the push-back gathered this frame so it is applied only once.
		mPushVector = Vector2.Zero;
	}
}
}
