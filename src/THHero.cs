/*
 * Runs a player-controlled character on top of THCharacter, covering input, equipped weapon and
 * tool, aiming, damage and invincibility, riding creatures, surface and field effects, and
 * drowning. Inventory changes go through the save data and then rebuild the inventories of both
 * GetTrace and GetDrone. Each frame UpdateInternal does the following in order: it does
 * active-hero bookkeeping, carries the hero along with any ground creature, runs the base update,
 * and applies mount or dismount changes. It then computes field effects, runs drowning, pulls the
 * hero back to the last good position, smooths aiming and clears the push vector.
 * UpdateAimingAndFacing, UpdateCoolDownAndInvincibility and UpdateWeaponInputAndTriggers are
 * separate per-frame steps that share the same fields.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;

namespace WelveRex
{
    /// <summary>
    /// Only the active hero runs the camera, automap, low-health beep, last-good-position and
    /// drowning parts of UpdateInternal.
    /// </summary>
    internal class THHero : THCharacter
    {
        /// <summary>
        /// Read by UpdateInternal to decide whether the hero-only bookkeeping and the out-of-bounds
        /// restore run.
        /// </summary>
        private bool mIsActiveHero;
        public THSaveData mSaveData;
        public THWeapon mCurrentWeapon;
        public THWeapon mCurrentTool;
        protected List<THWeapon> mWeapons;
        protected List<THWeapon> mTools;
        /// <summary>
        /// SetGroundCreature only records a change here. UpdateInternal applies it after the base
        /// update by dismounting mPreviousGroundCreature, mounting mGroundCreature and clearing
        /// mGroundCreatureDirty.
        /// </summary>
        protected THCreature mGroundCreature;
        protected THCreature mPreviousGroundCreature;
        private bool mGroundCreatureDirty;
        /// <summary>
        /// Hero position minus creature position, rounded to whole pixels, so the hero can be
        /// snapped onto a moving creature without jitter.
        /// </summary>
        private Vector2 mGroundCreatureDelta = Vector2.Zero;
        protected THCreature mSwallowCreature;
        /// <summary>
        /// Offset from the swallowing creature, captured once when SetSwallowCreature is given a
        /// creature.
        /// </summary>
        protected Vector2 mSwallowCreatureDelta = Vector2.Zero;
        public THFacingDirs mLastFacing;
        public THFacingDirs mMovingDir;
        /// <summary>
        /// Holds the new facing only on a frame where the facing changed. On all other frames it is
        /// None.
        /// </summary>
        public THFacingDirs mNewFacing;
        /// <summary>
        /// mLastAimingDir keeps the previous frame's value. It is put back on the sprite while the
        /// hero is paused.
        /// </summary>
        protected THAimingDirs mAimingDir = THAimingDirs.H;
        protected THAimingDirs mLastAimingDir = THAimingDirs.H;
        public THInput mInput;
        /// <summary>
        /// Only stored and returned here. mInput is what the hero's own logic reads.
        /// </summary>
        protected THInput mInputOverride;
        /// <summary>
        /// mAimingAngle is the raw angle used for firing. mStart, mTarget and mSmoothedAimingAngle
        /// drive an 8-frame linear blend toward each new target.
        /// </summary>
        protected float mAimingAngle;
        protected float mStartAimingAngle;
        protected float mTargetAimingAngle;
        protected float mSmoothedAimingAngle;
        protected float mSmoothedAimingFrameCount;
        protected SpriteEffects mAimingFlip;
        /// <summary>
        /// mMuzzlePos is the unsmoothed world muzzle. The Start, Target and Smoothed offsets blend
        /// the local "Muzzle0" attachment offset over 8 frames, the same way as the angle.
        /// </summary>
        protected Vector2 mMuzzlePos;
        protected Vector2 mStartMuzzleOffset;
        protected Vector2 mTargetMuzzleOffset;
        protected Vector2 mSmoothedMuzzleOffset;
        protected Vector2 mSmoothedMuzzlePos;
        protected float mSmoothedMuzzleFrameCount;
        /// <summary>
        /// Reset at the start of every UpdateWeaponInputAndTriggers and set there when firing is
        /// allowed this frame.
        /// </summary>
        public bool mFiredWeaponThisFrame;
        public bool mFiredToolThisFrame;
        /// <summary>
        /// Counted down in frames by UpdateCoolDownAndInvincibility and clamped at zero. They are
        /// reloaded from the weapon's GetCoolDown when it fires.
        /// </summary>
        protected float mWeaponCoolDown;
        protected float mToolCoolDown;
        /// <summary>
        /// While above zero, TakeDamage and LeechDamage do nothing. TakeDamage sets it to 75
        /// frames.
        /// </summary>
        protected float mInvincibilityFrames;
        public THSoundEffect mJumpSound;
        public THSoundEffect mLandSound;
        public THSoundEffect mWoundSound;
        public THSoundEffect mDeathSound;
        protected THSurfaceEffect mDefaultSurfaceEffect;
        protected THSurfaceEffect mCurrentSurfaceEffect;
        /// <summary>
        /// Set only when ComputeFieldEffects destroys a damageable tile under the hero this call.
        /// </summary>
        protected bool mGroundCrumbled;
        /// <summary>
        /// Set false by ComputeFieldEffects when the nose is inside a field tile whose effect can
        /// drown. mBreathPoints and mDrowningFrames refill whenever breathing is possible.
        /// </summary>
        protected bool mCanBreathe = true;
        protected int mBreathPoints = THHeroFlags.MAX_BREATH_POINTS;
        protected float mDrowningFrames = THHeroFlags.DROWNING_PERIOD;
        /// <summary>
        /// Counts beeps since health went low, so the beep volume can fade. It resets to zero once
        /// health is no longer low.
        /// </summary>
        protected int mLowHealthBeepCount;
        protected string mCurrentRoomName;
        protected string mCurrentAreaName;
        /// <summary>
        /// Updated only while the active hero's bounds sit fully inside the area and touch no tile.
        /// It is restored when the hero leaves the area or its center enters a tile.
        /// </summary>
        public Vector2 mLastKnownGoodPosition;

        /// <summary>
        /// God mode blocks all damage. KO mode makes any LeechDamage fatal. Forced-weapon mode
        /// makes SetCurrentWeapon do nothing.
        /// </summary>
        internal static bool God_Mode_Cheat = false;
        internal static bool KOMode_Mode_Cheat = false;
        internal static bool Force_Weapon_Mode_Cheat = false;

        public THHero(ContentManager content, Vector2 position, THSaveData saveData)
            : base(position)
        {
            mSaveData = saveData;
            mAllegiance = THAllegiance.FRIEND;
            // The hero gets its own THInput built from the settings, starting from the game's
            // current input state.
            mInput = new THInput(THGame.mGame.GetSettingsData());
            mInput.CopyStateFrom(THGame.mGame.mInput);
            SetFacing(THFacingDirs.Right);
            mLastFacing = THFacingDirs.Right;
            mMovingDir = THFacingDirs.None;
            mAimingDir = THAimingDirs.H;
            mLastAimingDir = THAimingDirs.H;
            mDefaultSurfaceEffect = THGame.GetGameplay().GetEffectsManager().GetSurfaceEffect("TraceDefault");
            mCurrentSurfaceEffect = mDefaultSurfaceEffect;
            mInvincibilityFrames = 0;
            mHitPoints = -1;
            mMaxHitPoints = -1;
            mMaxDamageStunFrames = 8;
            mMaxDamageFlashFrames = 87;
            mLastKnownGoodPosition = position;
        }

        // Sets up the sprite used by the hero.  This needs to be set up
        // by subclasses during LoadContent so it can specify the correct
        // name of the asset.
        internal void InitializeSprite(ContentManager content, string rootName, string colorScheme)
        {
            // The asset path is built from rootName, so the packed sprite XML must exist under
            // that name.
            THAimingSprite newSprite =
                  new THAimingSprite(content, "Content/Art/Sprites/Packed/" + rootName + ".xml",
                                     colorScheme);

            // Copy pose from previous sprite.
            if (mSprite != null)
            {
                newSprite.PlayAnimation(mSprite.GetCurrentAnimationName(), true);
                newSprite.SetFlip(mSprite.GetFlip());
                newSprite.SetAiming(((THAimingSprite)mSprite).GetAiming());
                newSprite.QueueAnimation(mSprite.GetQueuedAnimationName(), mSprite.GetQueuedAnimationFrame());
                // The frame index is set after PlayAnimation and QueueAnimation so that the copied
                // frame is the last thing applied.
                newSprite.SetFrameIndex(mSprite.GetFrameIndex());
                newSprite.SetCameraFollowOffset(mSprite.GetCameraFollowOffset());
            }
            else
            {
                // First hero, begin first idle.
                newSprite.SetFlip(0);
                newSprite.SetAiming(mAimingDir);
            }
            newSprite.SetPosition(mPosition);

            // Update camera follow if this sprite is being followed.
            if (ReferenceEquals(THGame.GetGameplay().GetCamera().GetFollowSprite(), mSprite))
            {
                THGame.GetGameplay().GetCamera().Follow(newSprite, false);
            }

            mSprite = newSprite;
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

        // Can be overridden by subclasses in order to apply a filter, such as having a
        // shared inventory or assigning an item to a button.
        public virtual void AcquireItem(THItemRecord item)
        {
            // The item is recorded both in this hero's save data and in the game-wide settings
            // data.
            mSaveData.AcquireItem(item);
            THGame.mGame.GetSettingsData().AcquireItem(item);

            if (item.mType == THItemType.WEAPON)
            {
                THGame.mGame.GetCurrentSave().SetCurrentWeapon(item.mName);

                //Automatically assign new weapons to the hotkeys if they're currently empty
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

            // Both inventories are rebuilt whichever hero acquired the item.
            THGame.GetGameplay().GetTrace().RebuildInventory();
            THGame.GetGameplay().GetDrone().RebuildInventory();
        }

        public virtual void RemoveItem(THItemRecord item)
        {
            if (item.mType == THItemType.WEAPON)
            {
                //Find which hotkey num it's assigned to
                string weaponName = item.mName;
                List<THItemData> weapons = mSaveData.GetWeapons();
                int hotkeyNum = 0;
                // If the weapon is on no hotkey, hotkeyNum finishes at 10 and the clear-and-refill
                // step is skipped.
                for (; hotkeyNum < 10; hotkeyNum++)
                {
                    if (mSaveData.GetWeaponQuickSelect(hotkeyNum) == weaponName) { break; }
                }

                if (hotkeyNum < 10)
                {
                    mSaveData.SetWeaponQuickSelect(hotkeyNum, "");

                    //Automatically assign another weapon to that hotkey, if there are any available
                    if (weapons.Count > 10)
                    {
                        for (int i = 0; i < weapons.Count; i++)
                        {
                            string weaponToAssign = weapons[i].mItemRecord.mName;

                            bool inUse = false;
                            for (int j = 0; j < 10; j++)
                            {
                                if (weaponToAssign == mSaveData.GetWeaponQuickSelect(j))
                                {
                                    inUse = true;
                                    break;
                                }
                            }

                            if (!inUse)
                            {
                                mSaveData.SetWeaponQuickSelect(hotkeyNum, weaponToAssign);
                                break;
                            }
                        }
                    }
                }

                //If the removed item is the current weapon, switch to something else
                if (weaponName == mSaveData.mCurrentWeapon)
                {
                    // The replacement comes from hotkey 1 if the removed weapon sat on hotkey 0,
                    // and from hotkey 0 otherwise, which includes the not-on-a-hotkey case where
                    // hotkeyNum is 10.
                    string newWeapon = hotkeyNum == 0 ? mSaveData.GetWeaponQuickSelect(1) : mSaveData.GetWeaponQuickSelect(0);

                    // If that hotkey is empty, the first listed weapon is used, or the second if
                    // the first is the one being removed. With one weapon or none, newWeapon stays
                    // empty.
                    if (string.IsNullOrEmpty(newWeapon) && weapons.Count > 1)
                    {
                        newWeapon = weaponName == weapons[0].mItemRecord.mName ? weapons[1].mItemRecord.mName : weapons[0].mItemRecord.mName;
                    }

                    mSaveData.SetCurrentWeapon(newWeapon);
                }

                if (weaponName == mSaveData.mPreviousWeapon)
                {
                    mSaveData.mPreviousWeapon = "";
                }
            }
            else if (item.mType == THItemType.TOOL)
            {
                List<THItemData> tools = mSaveData.GetTools();
                // With two or more tools, the first of the first two that is not being removed
                // becomes current. With fewer, the current tool is set to null.
                if (tools.Count > 1)
                {
                    if (tools[0].mItemRecord.mName != item.mName)
                    {
                        mSaveData.SetCurrentTool(tools[0].mItemRecord.mName);
                    }
                    else
                    {
                        mSaveData.SetCurrentTool(tools[1].mItemRecord.mName);
                    }
                }
                else
                {
                    mSaveData.SetCurrentTool(null);
                }
            }

            mSaveData.RemoveItem(item);
            THGame.GetGameplay().GetTrace().RebuildInventory();
            THGame.GetGameplay().GetDrone().RebuildInventory();
        }

        public virtual void RebuildInventory()
        { }

        public bool GetIsActiveHero()
        {
            return mIsActiveHero;
        }

        internal void SetActiveHero(bool onoff)
        {
            mIsActiveHero = onoff;
        }

        internal void SetCurrentWeapon(string name)
        {
            // With the forced-weapon cheat on, the equipped weapon never changes.
            if (Force_Weapon_Mode_Cheat) { return; }

            // The old weapon is unequipped before the new one is equipped. If the factory returns
            // null, the hero is left with no weapon.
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

        internal void SetCurrentTool(THWeapon tool)
        {
            // A null tool, including an unknown name from the overload above, is ignored and the
            // current tool stays equipped.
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

        public override void SetInputPaused(bool onoff)
        {
            mInput.SetPaused(onoff);
            // Pausing also clears the input. Unpausing only lifts the pause flag.
            if (onoff == true)
            {
                mInput.Clear();
            }
        }

        internal void SetGroundCreature(THCreature creature)
        {
            // Passing the creature already set does nothing. A real change is applied later in
            // UpdateInternal, not here.
            if (!ReferenceEquals(mGroundCreature, creature))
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

        internal void SetSwallowCreature(THCreature creature)
        {
            mSwallowCreature = creature;
            if (creature != null)
            {
                // Records where the hero sits relative to the creature at the moment it is
                // swallowed.
                mSwallowCreatureDelta = mPosition - creature.GetPosition();

                // Immediately engage smoothing.
                if (THGame.GetGameplay().GetCamera().GetPositionSmoothing() == 0.0f)
                {
                    THGame.GetGameplay().GetCamera().SetPositionSmoothing(30);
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

        /// <summary>
        /// Zero defaults meant for subclasses that move under gravity and jump.
        /// </summary>
        public virtual float GetGravity()
        {
            return 0.0f;
        }

        public virtual float GetJumpReleaseGravity()
        {
            return 0.0f;
        }

        public virtual float GetInitialJumpVelocity()
        {
            return 0.0f;
        }

        public THWeapon GetCurrentWeapon()
        {
            return mCurrentWeapon;
        }

        public THWeapon GetCurrentTool()
        {
            return mCurrentTool;
        }

        /// <summary>
        /// Default nose is the hero position. ComputeFieldEffects tests it against drownable field
        /// tiles to decide whether the hero can breathe.
        /// </summary>
        public virtual Vector2 GetNosePosition()
        {
            return mPosition;
        }

        internal void SetSurfaceEffect(THSurfaceEffect effect, Vector2 position, Vector2 velocity)
        {
            // Start and End are called only when the effect changes, with the new effect started
            // before the old one ends. The new effect must not be null when it differs.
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
        /// Runs two passes over the tiles the collision bounds cover. First, square field tiles
        /// that intersect the bounds supply the effect; the last one in row-major order wins. Only
        /// if none does, square surface tiles in the one-pixel row under the bounds are checked.
        /// Destruct-on-touch surfaces are destroyed instead of becoming the effect.
        /// </summary>
        internal void ComputeFieldEffects(THRoom room, THTileMap tileMap)
        {
            if (mSprite == null)
            {
                return;
            }

            // Both flags are reset each call, so they describe only this frame's contact.
            mGroundCrumbled = false;
            mCanBreathe = true;

            THCollidable collidable = mSprite.GetWorldCollisionBounds();
            RectangleF collidableBounds = collidable.CreateBoundingRect();

            THTileMapTile[] tiles = tileMap.GetTiles();
            int widthTiles = tileMap.mWidthTiles;
            int minTileX, maxTileX, minTileY, maxTileY;
            tileMap.GetTileRange(collidableBounds, out minTileX, out maxTileX, out minTileY, out maxTileY);

            THSurfaceEffect newEffect = mDefaultSurfaceEffect;

            // Field check.
            for (int tileY = minTileY; tileY <= maxTileY; ++tileY)
            {
                for (int tileX = minTileX; tileX <= maxTileX; ++tileX)
                {
                    // Tiles are stored row-major. For example, tile (3, 2) in a 40-wide map is
                    // index 2*40+3 = 83.
                    int tileIndex = (tileY * widthTiles) + tileX;
                    if (tiles[tileIndex].GetIsField() &&
                        tiles[tileIndex].mCollisionShape == THTileCollisionShape.SQUARE &&
                        collidable.ComputeIntersection(tiles[tileIndex].mBounds))
                    {
                        THTileProperties properties = tiles[tileIndex].GetProperties();
                        if (properties.mSurfaceEffect != null)
                        {
                            newEffect = properties.mSurfaceEffect;

                            // Drowning needs the nose itself inside the tile, not just the bounds
                            // touching it.
                            if (newEffect.GetCanDrown() && tiles[tileIndex].mBounds.Contains(GetNosePosition()))
                            {
                                mCanBreathe = false;
                            }
                        }
                    }
                }
            }

            // If no field, then check ground.
            if (ReferenceEquals(newEffect, mDefaultSurfaceEffect))
            {
                // The rectangle becomes a 1-pixel strip just below the feet.
                collidableBounds.Y = collidableBounds.Bottom;
                collidableBounds.Height = 1;

                // The value is rounded up before integer division by 16 and clamped into the map.
                // For example, a bottom of 95.3 becomes 96, which gives row 6.
                int tileY = (int)Math.Ceiling(collidableBounds.Y) / 16;
                tileY = THUtil.ClampTile(tileY, 0, tileMap.mHeightTiles - 1);
                for (int tileX = minTileX; tileX <= maxTileX; ++tileX)
                {
                    int tileIndex = (tileY * widthTiles) + tileX;
                    if (tiles[tileIndex].GetIsSurface() &&
                        tiles[tileIndex].mCollisionShape == THTileCollisionShape.SQUARE &&
                        collidableBounds.Intersects(tiles[tileIndex].mBounds))
                    {
                        THTileProperties properties = tiles[tileIndex].GetProperties();
                        if (properties.mSurfaceEffect != null)
                        {
                            // A crumbling surface is destroyed once and flags mGroundCrumbled, but
                            // it never becomes the current effect.
                            if (properties.mSurfaceEffect.GetDestructsOnTouch())
                            {
                                if (properties.mType == THMapObjectType.Damageable)
                                {
                                    THDamageableTile damageable = room.GetDamageableTile(tileIndex);
                                    if (!damageable.IsDestructed())
                                    {
                                        damageable.Destruct();
                                        mGroundCrumbled = true;
                                    }
                                }
                            }
                            else
                            {
                                newEffect = properties.mSurfaceEffect;
                            }
                        }
                    }
                }
            }

            SetSurfaceEffect(newEffect, mPosition, mVelocity);
        }

        #region IAiming Implementation

        public override void GetAimingAngleAndFlip(out float angle, out SpriteEffects flip)
        {
            angle = mAimingAngle;
            flip = mAimingFlip;
        }

        /// <summary>
        /// Returns the direction vector for the raw aiming angle, not the smoothed one.
        /// </summary>
        public Vector2 GetAimingAngle()
        {
            return THUtil.GetVectorFromAngle(mAimingAngle);
        }

        #endregion

        public override void Die()
        {
            // Invincibility is cleared on death.
            mIsAlive = false;
            mInvincibilityFrames = 0;
            mSprite.GetWorldCollisionBounds();
        }

        public virtual bool CanFire()
        {
            // Firing needs all of these: alive, not paused, input not paused, not stunned, a
            // weapon that can fire, a state that allows firing, no tool currently firing, and no
            // tool fired this frame.
            bool ret = (mIsAlive && 
                        !mPaused &&
                        !GetInputPaused() &&
                        mDamageStunFrames == 0 &&
                        mCurrentWeapon != null &&
                        mCurrentWeapon.CanFire() &&
                        mCurrentState.CanFire() &&
                        ((mCurrentTool == null) || (!mCurrentTool.IsFiring())) &&
                        !mFiredToolThisFrame);

            // Even when every other condition holds, a remaining weapon cool-down blocks firing.
            if (ret)    // Cool down check.
            {
                if (mWeaponCoolDown > 0)
                {
                    return false;
                }
            }

            return ret;
        }

        public virtual bool CanUseTool()
        {
            return false;
        }

        // Has to be called when a main state has control.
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

        /// <summary>
        /// Mirrors FireWeapon for the tool and reloads the tool cool-down.
        /// </summary>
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
        /// Unlike TakeDamage, this grants no invincibility or stun and plays no sound, so repeated
        /// calls keep hurting. Drowning in UpdateInternal uses it.
        /// </summary>
        public virtual THDamageResult LeechDamage(int damage)
        {
            if (!God_Mode_Cheat && mIsAlive && mInvincibilityFrames <= 0)
            {
                SubtractHitPoints(damage);
                if (GetHitPoints() <= 0 || KOMode_Mode_Cheat)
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
            return THHeroFlags.MAX_BREATH_POINTS;
        }

        public override THDamageResult TakeDamage(THWeapon weapon, THCharacter attacker, ref THCollisionResults collisionResults)
        {
            if (!God_Mode_Cheat && mIsAlive && mInvincibilityFrames <= 0)
            {
                // The hit starts 75 frames of invincibility and a 75-frame flash. A survivor's
                // flash is then reset to mMaxDamageFlashFrames, along with the stun frames.
                mInvincibilityFrames = 75;
                SetDamageFlashFrames(75);
                mSprite.SetFacing(mFacing);

                mWoundSound.Play();

                // The damage amount comes only from the weapon's GetDamage.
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

        public virtual void OnCreatureMount(THCreature creature)
        {
            creature.OnHeroMount(this);

            // The offset is rounded to whole pixels and the hero snapped onto it. For example,
            // hero (100.4, 50.6) on a creature at (90, 40) gives offset (10, 11), and the hero
            // moves to (100, 51).
            mGroundCreatureDelta = mPosition - creature.GetPosition();
            mGroundCreatureDelta.X = (float)Math.Round(mGroundCreatureDelta.X);
            mGroundCreatureDelta.Y = (float)Math.Round(mGroundCreatureDelta.Y);
            mPosition = creature.GetPosition() + mGroundCreatureDelta;
        }

        public virtual void OnCreatureDismount(THCreature creature)
        {
            creature.OnHeroDismount(this);
        }

        // For subclasses
        public virtual void UpdateAimingDir(float elapsedFrames)
        {
            // Always aim in the direction of the state.
            if (mCurrentState.GetAimingDirOverride() != THAimingDirs.INVALID)
            {
                mAimingDir = mCurrentState.GetAimingDirOverride();
                return;
            }

            // Else figure something out based on inputs.
            if (mInput.ActionDown(THInputActions.Left) ||
                mInput.ActionDown(THInputActions.Right))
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

        internal void UpdateAimingAngle(float elapsedFrames)
        {
            // mMuzzlePos uses the unsmoothed attachment offset, so shots start at the muzzle's
            // current frame position.
            ComputeAimingAngleAndFlip(out mAimingAngle, out mAimingFlip);
            THSprite sprite = (THSprite)mSprite;
            Vector2 localMuzzleOffset = sprite.GetAttachmentOffset("Muzzle0");
            mMuzzlePos = mSprite.GetPosition() + localMuzzleOffset;

            // Wraparound (at zero and 360)
            float wrapTest = mAimingAngle - mTargetAimingAngle;
            if (wrapTest > MathHelper.Pi)
            {
                mAimingAngle -= THConstants.TWO_PI;
            }
            else if (wrapTest < -MathHelper.Pi)
            {
                mAimingAngle += THConstants.TWO_PI;
            }

            // Reset interpolation if needed.
            if (mAimingAngle != mTargetAimingAngle)
            {
                // A gap still at least π is snapped at once. Otherwise a new 8-frame blend starts
                // from the current smoothed angle.
                if (Math.Abs(mAimingAngle - mTargetAimingAngle) >= MathHelper.Pi)
                {
                    mTargetAimingAngle = mAimingAngle;
                    mSmoothedAimingAngle = mAimingAngle;
                }
                else
                {
                    mStartAimingAngle = mSmoothedAimingAngle;
                    mTargetAimingAngle = mAimingAngle;
                    mSmoothedAimingFrameCount = 0;
                }
            }
            if (localMuzzleOffset != mTargetMuzzleOffset)
            {
                mStartMuzzleOffset = mSmoothedMuzzleOffset;
                mTargetMuzzleOffset = localMuzzleOffset;
                mSmoothedMuzzleFrameCount = 0;
            }

            // Smoothing.
            if (mSmoothedAimingAngle != mTargetAimingAngle)
            {
                // Blends linearly over 8 frames of elapsed time. For example, 4 frames in gives
                // the halfway value, and from 8 frames on the value equals the target.
                mSmoothedAimingFrameCount += elapsedFrames;
                float interpolate = mSmoothedAimingFrameCount / 8f;
                interpolate = MathHelper.Min(interpolate, 1.0f);
                mSmoothedAimingAngle = MathHelper.Lerp(mStartAimingAngle, mTargetAimingAngle,
                                                       interpolate);
            }
            if (mSmoothedMuzzleOffset != mTargetMuzzleOffset)
            {
                mSmoothedMuzzleFrameCount += elapsedFrames;
                float interpolateMuzzle = mSmoothedMuzzleFrameCount / 8f;
                interpolateMuzzle = MathHelper.Min(interpolateMuzzle, 1.0f);
                mSmoothedMuzzleOffset = Vector2.Lerp(mStartMuzzleOffset, mTargetMuzzleOffset,
                                                     interpolateMuzzle);
            }
            // The smoothed muzzle position is recomputed every call from the sprite's current
            // position.
            mSmoothedMuzzlePos = mSprite.GetPosition() + mSmoothedMuzzleOffset;
        }

        public THAimingDirs GetLastAimingDir()
        {
            return mLastAimingDir;
        }

        protected void UpdateAimingAndFacing(float elapsedFrames)
        {
            // Last facing and aiming are saved before anything can change them. Dead or stunned
            // heroes keep their facing but stop moving.
            mLastFacing = mFacing;
            mLastAimingDir = mAimingDir;

            if (!mIsAlive || mDamageStunFrames > 0)
            {
                mMovingDir = THFacingDirs.None;
                return;
            }

            // Determine facing and moving dir.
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
            else if (!mInput.ActionDown(THInputActions.Right))
            {
                if (mInput.ActionDown(THInputActions.Left))
                {
                    mMovingDir = THFacingDirs.Left;
                    SetFacing(THFacingDirs.Left);
                }
                else
                {
                    mMovingDir = THFacingDirs.None;
                }
            }
            else if (!mInput.ActionDown(THInputActions.Left))
            {
                if (mInput.ActionDown(THInputActions.Right))
                {
                    mMovingDir = THFacingDirs.Right;
                    SetFacing(THFacingDirs.Right);
                }
                else
                {
                    mMovingDir = THFacingDirs.None;
                }
            }

            // A facing change plays the current surface effect's rustle and sets mNewFacing for
            // this frame only.
            if (mLastFacing != mFacing)
            {
                mNewFacing = mFacing;
                mCurrentSurfaceEffect.PlayRustle();
            }
            else
            {
                mNewFacing = THFacingDirs.None;
            }
            mSprite.SetFacing(mFacing);

            // Determine aiming.
            UpdateAimingDir(elapsedFrames);
            ((THAimingSprite)mSprite).SetAiming(mAimingDir);
        }

        /// <summary>
        /// Meant to run once per frame with the frames elapsed since the last call.
        /// </summary>
        protected void UpdateCoolDownAndInvincibility(float elapsedFrames)
        {
            // Weapon coolDown
            if (mWeaponCoolDown > 0)
            {
                mWeaponCoolDown = Math.Max(0, mWeaponCoolDown - elapsedFrames);
            }

            // Tool coolDown
            if (mToolCoolDown > 0)
            {
                mToolCoolDown = Math.Max(0, mToolCoolDown - elapsedFrames);
            }

            // Invincibility
            if (mInvincibilityFrames > 0)
            {
                // Invincibility may dip below zero for one call before being reset to zero. The
                // damage checks use <= 0, so either value allows damage.
                mInvincibilityFrames -= elapsedFrames;
            }
            else
            {
                mInvincibilityFrames = 0;
            }

            // Damage flash
            if (mDamageFlashFrames > 0)
            {
                // At 2 or more elapsed frames, visibility flips every call. Otherwise it follows
                // the flash count: for example, 5.5 remaining gives remainder 1.5 and the sprite
                // is hidden, while 4.5 gives 0.5 and it is shown.
                if (elapsedFrames >= 1.999999f)
                {
                    mSprite.SetVisible(!mSprite.GetVisible());
                }
                else
                {
                    float rem = mDamageFlashFrames % 2f;
                    mSprite.SetVisible(rem < 1f);
                }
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

        internal void UpdateWeaponInputAndTriggers()
        {
            // The flags are cleared before the pause check, so a paused hero reports no firing.
            mFiredWeaponThisFrame = false;
            mFiredToolThisFrame = false;

            if (mPaused || mInput.GetPaused())
            {
                return;
            }

            if (mPaused || mInput.GetPaused())
            {
                return;
            }

            // A weapon press wins over a tool attempt in the same frame. A blocked tool attempt
            // plays the invalid sound only when the tool is a THDroneGun.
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

            // Weapon and tool push-back add into mPushVector, which UpdateInternal sets back to
            // zero at the end of its update.
            if (mCurrentWeapon != null)
            {
                mPushVector += mCurrentWeapon.GetPushBack();
            }

            if (mCurrentTool != null)
            {
                mPushVector += mCurrentTool.GetPushBack();
            }

            // Check the hero against each trigger region.
            THGame.GetGameplay().GetCurrentRoom().CheckTriggerRegions(this);
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            THRoom room = THGame.GetGameplay().GetCurrentRoom();
            THAreaMap areaMap = room.GetAreaMap();
            // Everything in this block applies only to the active hero.
            if (GetIsActiveHero())
            {
                THCollidable collidable = GetWorldCollisionBounds();
                RectangleF collidableRect = collidable.CreateBoundingRect();
                // The last good position is taken only when the bounds lie fully within the area
                // and overlap no solid tile.
                if (areaMap.GetPixelBounds().Contains((Rectangle)collidableRect))
                {
                    if (!THRectanglePhysics.ComputeStaticCollidableToTileCollision(areaMap.GetTileMap(), collidable))
                    {
                        mLastKnownGoodPosition = mPosition;
                    }
                }

                THGame.mGame.GetCurrentSave().AutomapPosition(mPosition);

                if (!mPaused && !mInput.GetPaused())
                {
                    // On entering the secret world, only the sprite is synced and updated before
                    // returning. Ground riding, the base update, field effects and the rest of
                    // this method are skipped for this frame.
                    if (areaMap.EnteredSecretWorld(this))
                    {
                        mSprite.SetPosition(mPosition);
                        if (!mPaused)
                        {
                            mSprite.Update(elapsedFrames);
                        }
                        return; 
                    }

                    // Camera.
                    THGame.GetGameplay().GetCurrentRoom().UpdateCameraBoundsAgainst(mSprite);

                    // If hp low, play low health beep every 2 beats
                    if ((float)GetHitPoints() / (float)GetMaxHitPoints() < THHeroFlags.LOW_HEALTH_PERCENT)
                    {
                        float multiplier = 1f;
                        THTrackListing trackListing = THGame.mGame.mAudio.GetCurrentTrack();
                        if (trackListing != null)
                        {
                            multiplier = trackListing.mLowHealthMultiplier;
                        }

                        // Beats are counted in quarters scaled by the track's multiplier, and a
                        // beep fires when the count reaches a new even value. For example, with
                        // multiplier 1, going from beat 2.4 to 2.6 moves the count from 9 to 10,
                        // so it beeps.
                        int lastBeatCount = (int)(THGame.mGame.mAudio.GetLastBeatCount() * 4 * multiplier);
                        int beatCount = (int)(THGame.mGame.mAudio.GetBeatCount() * 4 * multiplier);
                        if ((beatCount & 0x01) == 0 && beatCount > lastBeatCount)
                        {
                            // hr monitor should die down
                            float volume = 1.0f;
                            // After NUM_LOW_HEALTH_FADEOUT_BEEPS beeps, the volume drops by one
                            // eighth per beep and is then mapped into the range from
                            // LOW_HEALTH_BEEP_MIN_VOLUME to 1. For example, 4 beeps past the
                            // threshold gives 0.5, which lands halfway between the minimum and 1.
                            if (mLowHealthBeepCount > THHeroFlags.NUM_LOW_HEALTH_FADEOUT_BEEPS)
                            {
                                volume = 1.0f - (float)(mLowHealthBeepCount - THHeroFlags.NUM_LOW_HEALTH_FADEOUT_BEEPS) / 8.0f;
                            }

                            volume = MathHelper.Clamp(volume, 0, 1f);

                            volume = MathHelper.Lerp(THHeroFlags.LOW_HEALTH_BEEP_MIN_VOLUME, 1.0f, volume);

                            THGame.mGame.mAudio.mLowHealthBeepSound.SetVolume(volume);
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

            // Update current ground creature.
            if (mGroundCreature != null)
            {
                Vector2 creatureNewPos = mGroundCreature.GetPosition();
                // The hero is carried by the creature's movement since its last position.
                Vector2 creatureDeltaPos = creatureNewPos - mGroundCreature.GetLastPosition();
                mPosition = mPosition + creatureDeltaPos;
                Vector2 computedDelta = mPosition - creatureNewPos;
                // If the carried offset is within 0.5 of the stored one, the hero snaps exactly to
                // it. Otherwise the hero was blocked, and the new offset is stored, rounded to
                // whole pixels.
                if (THUtil.IsEqualVector2(computedDelta, mGroundCreatureDelta, 0.5f))
                {
                    // Immediately snap if we didn't go against a wall or something.
                    // This is to avoid popping.
                    computedDelta = mGroundCreatureDelta;
                    mPosition = creatureNewPos + mGroundCreatureDelta;
                }
                else
                {
                    mGroundCreatureDelta = computedDelta;
                    mGroundCreatureDelta.X = (float)Math.Round(mGroundCreatureDelta.X);
                    mGroundCreatureDelta.Y = (float)Math.Round(mGroundCreatureDelta.Y);
                }

                // This is so you continue to sink with the tile below eventually.
                THCollidable groundCollidable = mGroundCreature.GetWorldCollisionBounds();
                RectangleF groundRect = groundCollidable.CreateBoundingRect();
                // The hero's feet are pinned to the creature's top edge, so the hero follows it
                // when it sinks.
                mPosition.Y = groundRect.Top;
                mSprite.SetPosition(mPosition);
            }

            // Parent update.
            base.UpdateInternal(elapsedFrames);

            // Handle mounting and dismounting any ground creature.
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

            // Set up field effects.
            ComputeFieldEffects(room, areaMap.GetTileMap());

            // Run drowning (char only).  If we're dead or in the death state, then don't take more damage.
            if (mIsAlive && !mIsDying)
            {
                if (!mCanBreathe)
                {
                    if (mIsActiveHero && this is THTrace)
                    {
                        // Every DROWNING_PERIOD frames, breath drops by DROWNING_OXYGEN_RATE. Once
                        // breath is gone, each period instead clamps it to 0 and calls
                        // LeechDamage, which ignores invincibility only in that it grants none.
                        mDrowningFrames -= elapsedFrames;
                        if (mDrowningFrames <= 0)
                        {
                            mDrowningFrames += THHeroFlags.DROWNING_PERIOD;
                            if (mBreathPoints > 0)
                            {
                                mBreathPoints -= THHeroFlags.DROWNING_OXYGEN_RATE;
                                THGame.mGame.mAudio.mBreathMeterSound.Play();
                            }
                            else
                            {
                                mBreathPoints = 0;
                                THDamageResult result = LeechDamage(THHeroFlags.DROWNING_DAMAGE);
                                if ((result == THDamageResult.WOUNDED || result == THDamageResult.DIED) && mWoundSound != null)
                                {
                                    mWoundSound.Play();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Breathing refills breath to the maximum and restarts the period.
                    mBreathPoints = THHeroFlags.MAX_BREATH_POINTS;
                    mDrowningFrames = THHeroFlags.DROWNING_PERIOD;
                }

                mCurrentSurfaceEffect.Update(this, elapsedFrames);

                if (mVelocity != Vector2.Zero)
                {
                    mCurrentSurfaceEffect.UpdateMovement(elapsedFrames);
                }
            }

            // While paused, the sprite shows the aiming direction saved at the last
            // UpdateAimingAndFacing.
            if (mPaused)
            {
                ((THAimingSprite)mSprite).SetAiming(mLastAimingDir);
            }
            else if (GetIsActiveHero())
            {
                THCollidable collidable = GetWorldCollisionBounds();
                RectangleF collidableRect = collidable.CreateBoundingRect();
                // The hero is sent back to the last good position if its bounds leave the area or
                // its center lands inside a solid tile.
                if (!areaMap.GetPixelBounds().Contains((Rectangle)collidableRect))
                {
                    SetPosition(mLastKnownGoodPosition);
                }
                else
                {
                    THCollisionResults unused;
                    if (THPhysics.ComputePointCollision(collidable.GetCenter(), areaMap.GetTileMap(), out unused))
                    {
                        SetPosition(mLastKnownGoodPosition);
                    }
                }
            }

            // Compute muzzle position (world space) and update interpolated aiming to it.
            UpdateAimingAngle(elapsedFrames);

            // Clear push vector at the end so it's always zero when we're not pushing.
            mPushVector = Vector2.Zero;
        }
    }
}
