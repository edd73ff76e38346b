/*
 * Drives the player hero: it builds the hero's movement states, weapons, tools and teleport
 * abilities from save data, then runs them each frame and draws the hero with the matching shader
 * effect. RebuildInventory reads which items are acquired and picks the sprite, the weapon and
 * tool lists, and a glitch teleport level. UpdateInternal copies input and runs cooldowns, aiming
 * and weapon triggers. It then runs either the charged wall teleport or the instant air teleport
 * and overclock path, selected by that level, before firing. Draw reads the same tick counters
 * those update paths leave behind to choose between the wall-glitch, overclock and normal body
 * passes, and then layers the air-teleport ghosts and the force shield on top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	/// <summary>
	/// The hero subclass: hit points and movement tuning are read from and written to the save data
	/// rather than kept locally, and each movement state is created once here and reused through
	/// Init calls.
	/// </summary>
	class THTrace : THHero
	{
		public THTraceHatchState mHatchState;
		public THTraceIdleState mIdleState;
		public THTraceCrouchState mCrouchState;
		public THTraceCrawlState mCrawlState;
		public THTraceRunState mRunState;
		public THTraceJumpState mJumpState;
		public THTraceWoundState mWoundState;
		public THTraceDeathState mDeathState;
		public THTraceWallTeleportState mWallTeleportState;
		public THTraceGrappleLatchState mGrappleLatchState;
		public THTraceGrappleSwingState mGrappleSwingState;
		public THTraceGrappleReelInState mGrappleReelInState;

		/// <summary>
		/// Shared phase of both teleport paths (wall charge, in-progress, air cooldown); TakeDamage
		/// and CanTeleport-gated input both read it, and SetGlitchTeleportState lets other code
		/// change it.
		/// </summary>
		THGlitchTeleportState mTeleportState;

		public THDrill mDrill;
		public THGlitchRay mGlitchRay;
		public THGrapple mGrapple;
		public THDroneGun mDroneGun;
		public THGlitchBomb mGlitchBomb;
		
		/// <summary>
		/// The overclock weapon, tile destroyer and the four spawners are created only when the
		/// RedCoat item is acquired, so every use of them sits behind an Overclock level check or a
		/// null test.
		/// </summary>
		THWeapon mOverclockTileDestroyer;
		THWeapon mOverclockWeapon;
		THParticleSpawner mOverclockGhostSpawner;
		THParticleSpawner mOverclockHighlightSpawner;
		THParticleSpawner mOverclockSquaresSpawner;
		THParticleSpawner mOverclockShadowSpawner;

		/// <summary>
		/// One layer of the glitch shader pass: the StaticMin and StaticMax pair is passed to the
		/// effect as StaticMin_StaticMax, and OffsetChance is scaled by the visual percent to
		/// decide whether that layer is displaced this frame.
		/// </summary>
		struct GlitchGhost
		{
			public float StaticMin;
			public float StaticMax;
			public float OffsetChance;
		};

		/// <summary>
		/// Three layers for the wall teleport draw, with successive static ranges and an offset
		/// chance that doubles from one layer to the next, so the last layer jitters most often.
		/// </summary>
		GlitchGhost[] mWallGlitchGhosts = new GlitchGhost[]
		{
			new GlitchGhost()
			{
				StaticMin = 0.000f,
				StaticMax = 0.330f,
				OffsetChance = 0.125f
			},
			new GlitchGhost()
			{
				StaticMin = 0.330f,
				StaticMax = 0.660f,
				OffsetChance = 0.250f
			},
			new GlitchGhost()
			{
				StaticMin = 0.660f,
				StaticMax = 1.000f,
				OffsetChance = 0.500f
			},
		};

		/// <summary>
		/// Two layers for the air teleport draw; their offset chance is not read, since
		/// DrawAirTeleport always places each layer at a random point between the current position
		/// and the teleport start.
		/// </summary>
		GlitchGhost[] AirGlitchGhosts = new GlitchGhost[]
		{
			new GlitchGhost()
			{
				StaticMin = 0.000f,
				StaticMax = 0.200f,
				OffsetChance = 0.5f
			},
			new GlitchGhost()
			{
				StaticMin = 0.800f,
				StaticMax = 1.000f,
				OffsetChance = 0.5f
			},
		};

		public THTendrils mTendrils;

		public THSprite mForceShieldSprite;

		/// <summary>
		/// Creatures that travel with the hero between rooms; their positions are stored relative
		/// to the camera while between rooms (see OnRoomExit and OnRoomEnter).
		/// </summary>
		List<THCreature> mGlitchedFollowers = new List<THCreature>();

		/// <summary>
		/// Cleared by UpdateAimingDir when the player aims DH, U or D, and set again once
		/// LockPosition is released, so a manual aim lasts only while that action is held.
		/// </summary>
		bool mAutoGrappleAim = true;

		bool mMissingNoGlitch = false;
		/// <summary>
		/// Holds the sixth weapon's original values while DoMissingNoGlitch has boosted them;
		/// non-null only between DoMissingNoGlitch and RemoveMissingNoGlitch.
		/// </summary>
		THWeaponData mPreviousWeaponData = null;

		/// <summary>
		/// Charge frames for the wall teleport; GetWallTeleportChargePercent divides by 60, so 30
		/// frames of charging reads as 0.5.
		/// </summary>
		float mWallTeleportTicks = 0.0f;
		/// <summary>
		/// Counts down from AIR_TELEPORT_COOLDOWN_FRAMES after an air teleport or overclock; both
		/// the cooldown gate and the visual strength are derived from it.
		/// </summary>
		float mAirTeleportCooldownTicks = 0.0f;
		/// <summary>
		/// Visual strength of the wall teleport charge: it rises with the charge and falls four
		/// times faster once charging stops, so the glitch effect lingers briefly after release.
		/// </summary>
		float mTeleportVisualTicks = 0.0f;
		float mTeleportVisualIntervalTicks = 0;
		/// <summary>
		/// Frames until mStaticOffset is re-rolled; it is reset to a random 0 to 7, so a new offset
		/// appears every one to eight frames.
		/// </summary>
		float mStaticOffsetRandomizeFrames = 0;
		/// <summary>
		/// Runs 0 to 30 during fade-in and 30 to 0 during fade-out; divided by 30 it gives the
		/// shield tint blend.
		/// </summary>
		float mForceShieldFadeInTicks = 0;
		Vector2 mTeleportVisualDir;
		/// <summary>
		/// Where the last air teleport began; DrawAirTeleport places ghosts between this point and
		/// the current position.
		/// </summary>
		Vector2 mAirTeleportStart;
		THForceShieldState mForceShieldState = THForceShieldState.INACTIVE;

		bool mLastTeleportFailed = false;
		Vector2 mStaticOffset;

		THGlitchTeleportLevel mGlitchTeleportLevel = THGlitchTeleportLevel.None;
		float mLastGroundedY = float.MaxValue;

		public bool mDiedThisGame = false;
		public bool mFirstDeath = false;

		bool mDroneFiring = false;

		/// <summary>
		/// Creates every movement state up front, loads inventory and sprite from the save, sets up
		/// sounds and the force shield sprite, and finally enters the hatch state. RebuildInventory
		/// must run before mSprite is used, since it is what initialises the sprite.
		/// </summary>
		public THTrace(ContentManager content, Vector2 position, THSaveData saveData)
			: base(content, position, saveData)
		{
			mHatchState = new THTraceHatchState();
			mIdleState = new THTraceIdleState();
			mCrouchState = new THTraceCrouchState();
			mRunState = new THTraceRunState();
			mCrawlState = new THTraceCrawlState();
			mJumpState = new THTraceJumpState();
			mWoundState = new THTraceWoundState();
			mDeathState = new THTraceDeathState();
			mWallTeleportState = new THTraceWallTeleportState();
			mGrappleLatchState = new THTraceGrappleLatchState();
			mGrappleSwingState = new THTraceGrappleSwingState();
			mGrappleReelInState = new THTraceGrappleReelInState();

			SetFacing(THFacingDirs.Right);
			mLastFacing = THFacingDirs.Right;
			mMovingDir = THFacingDirs.None;

			RebuildInventory();

			mSprite.SetPosition(position);

			// Shifts the camera target 16 pixels above the hero's position.
			mSprite.SetCameraFollowOffset(new Vector2(0, -16));

			mJumpSound = THGame.mGame.mAudio.CreateSoundEffect("TraceJump", 4);
			mLandSound = THGame.mGame.mAudio.CreateSoundEffect("TraceLand", 4);
			mWoundSound = THGame.mGame.mAudio.CreateSoundEffect("TraceWound");
			mDeathSound = THGame.mGame.mAudio.CreateSoundEffect("TraceDeath", 2);

			mDefaultSurfaceEffect = THGame.GetGameplay().GetEffectsManager().GetSurfaceEffect("TraceDefault");
			mCurrentSurfaceEffect = mDefaultSurfaceEffect;

			// The shield sprite starts its looping animation immediately but stays hidden until
			// ActivateForceShield makes it visible.
			mForceShieldSprite = new THAimingSprite(content, "Content/Art/Sprites/Packed/WeaponEffects.xml");
			if(mForceShieldSprite != null)
			{
				mForceShieldSprite.PlayAnimation("ForceShield", true);
				mForceShieldSprite.SetFlip(mSprite.GetFlip());
				mForceShieldSprite.SetTint(Color.DarkRed);
			}

			// The hatch state is entered last, after the sprite and sounds exist, because Init
			// receives the fully built hero.
			mCurrentState = mHatchState.Init(this);
		}

		/// <summary>
		/// Rebuilds the sprite, weapon and tool lists and the teleport level from the save data. It
		/// can be called again later, in which case tendrils are reinitialised rather than
		/// recreated. Each if-else chain checks the highest item first, so a save holding RedCoat
		/// and GlitchTeleport takes the RedCoat sprite and the Overclock level.
		/// </summary>
		public override void RebuildInventory()
		{
			THSaveData save = mSaveData;

			// mJustinBailey selects the leotard sprite set instead of the coat set; the item
			// priority order is the same in both branches.
			if (!save.mJustinBailey)
			{
				if (save.IsAcquired("RedCoat"))
				{
					InitializeSprite(THGame.GetGameplay().GetContent(), "TraceCoat", "Red");
				}
				else if (save.IsAcquired("BlackCoat"))
				{
					InitializeSprite(THGame.GetGameplay().GetContent(), "TraceCoat", "Black");
				}
				else if (save.IsAcquired("GlitchTeleport"))
				{
					InitializeSprite(THGame.GetGameplay().GetContent(), "TraceCoat", null);
				}
				else if (save.IsAcquired("DataDisruptor"))
				{
					InitializeSprite(THGame.GetGameplay().GetContent(), "Trace", null);
				}
				else
				{
					InitializeSprite(THGame.GetGameplay().GetContent(), "TraceUnarmed", null);
				}
			}
			else
			{
				if (save.IsAcquired("RedCoat"))
				{
					InitializeSprite(THGame.GetGameplay().GetContent(), "TraceLeotard", "Red");
				}
				else if (save.IsAcquired("BlackCoat"))
				{
					InitializeSprite(THGame.GetGameplay().GetContent(), "TraceLeotard", "Black");
				}
				else if (save.IsAcquired("GlitchTeleport"))
				{
					InitializeSprite(THGame.GetGameplay().GetContent(), "TraceLeotard", "White");
				}
				else if (save.IsAcquired("DataDisruptor"))
				{
					InitializeSprite(THGame.GetGameplay().GetContent(), "TraceLeotard", null);
				}
				else
				{
					InitializeSprite(THGame.GetGameplay().GetContent(), "TraceUnarmedLeotard", null);
				}
			}

			// Fresh lists are created before SetCurrentWeapon and SetCurrentTool run, so any
			// previous weapons are dropped on rebuild.
			mWeapons = new List<THWeapon>();
			mTools = new List<THWeapon>();
			SetCurrentWeapon(save.mCurrentWeapon);
			SetCurrentTool(save.mCurrentTool);

			bool tendrilsTop = save.IsAcquired("TendrilsTop");
			bool tendrilsBottom = save.IsAcquired("TendrilsBottom");
			// Tendrils are only created when at least one half is acquired; if neither is
			// acquired, an existing mTendrils object is left as it is.
			if (tendrilsTop || tendrilsBottom)
			{
				if (mTendrils == null)
				{
					mTendrils = new THTendrils(THGame.GetGameplay().GetContent(), this, tendrilsTop, tendrilsBottom);
				}
				else
				{
					mTendrils.Reinitialize(THGame.GetGameplay().GetContent(), tendrilsTop, tendrilsBottom);
				}
			}

			List<THItemData> weaponDatas = THGame.mGame.GetCurrentSave().GetWeapons();
			foreach(THItemData itemData in weaponDatas)
			{
				// Every weapon and tool instance comes from the weapon factory by item name, in
				// the order the save lists them; mWeapons index 5 is the sixth such weapon, which
				// DoMissingNoGlitch relies on.
				THWeapon weapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon(itemData.mItemRecord.mName);
				mWeapons.Add(weapon);
			}

			List<THItemData> toolDatas = THGame.mGame.GetCurrentSave().GetTools();
			foreach(THItemData itemData in toolDatas)
			{
				THWeapon tool = THGame.GetGameplay().GetWeaponFactory().GetWeapon(itemData.mItemRecord.mName);
				mTools.Add(tool);
			}

			if (save.IsAcquired("Drill"))
			{
				mDrill = (THDrill)THGame.GetGameplay().GetWeaponFactory().GetWeapon("Drill");
			}

			// The level-2 disruptor is checked before level 1, so owning both yields the stronger
			// ray.
			if (save.IsAcquired("AddressDisruptor2"))
			{
				mGlitchRay = (THGlitchRay)THGame.GetGameplay().GetWeaponFactory().GetWeapon("AddressDisruptor2");
			}
			else if (save.IsAcquired("AddressDisruptor1"))
			{
				mGlitchRay = (THGlitchRay)THGame.GetGameplay().GetWeaponFactory().GetWeapon("AddressDisruptor1");
			}
			
			if (save.IsAcquired("DroneGun"))
			{
				mDroneGun = (THDroneGun)THGame.GetGameplay().GetWeaponFactory().GetWeapon("DroneGun");
			}

			if (save.IsAcquired("Grapple"))
			{
				mGrapple = (THGrapple)THGame.GetGameplay().GetWeaponFactory().GetWeapon("Grapple");
			}
			
			if (save.IsAcquired("GlitchBomb"))
			{
				mGlitchBomb = (THGlitchBomb)THGame.GetGameplay().GetWeaponFactory().GetWeapon("GlitchBomb");
			}

			// The teleport level follows the coat priority: RedCoat gives Overclock, BlackCoat
			// gives AirTeleport, and GlitchTeleport gives WallTeleport. With none of these the
			// level is left as it was.
			if (save.IsAcquired("RedCoat"))
			{
				mGlitchTeleportLevel = THGlitchTeleportLevel.Overclock;

				mOverclockWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("OverclockWeapon");
				mOverclockTileDestroyer = THGame.GetGameplay().GetWeaponFactory().GetWeapon("OverclockTileDestroyer");

				THParticleManager particleManager = THGame.GetGameplay().GetEffectsManager().GetParticleManager();

				mOverclockGhostSpawner = particleManager.AllocateSpawner(THGame.GetGameplay().GetContent(),
					particleManager.GetSpawnerData("OverclockGhosts"), THGame.GetGameplay().GetGridEffect());
				// Each spawner starts with emission scale 0 so it emits nothing until an overclock
				// turns it up.
				mOverclockGhostSpawner.SetEmissionScale(0);

				mOverclockHighlightSpawner = particleManager.AllocateSpawner(THGame.GetGameplay().GetContent(),
					particleManager.GetSpawnerData("OverclockHighlight"), THGame.GetGameplay().GetGridEffect());
				mOverclockHighlightSpawner.SetEmissionScale(0);

				mOverclockSquaresSpawner = particleManager.AllocateSpawner(THGame.GetGameplay().GetContent(),
					particleManager.GetSpawnerData("OverclockSquares"), THGame.mGame.GetSpriteEffect());
				mOverclockSquaresSpawner.SetEmissionScale(0);

				mOverclockShadowSpawner = particleManager.AllocateSpawner(THGame.GetGameplay().GetContent(),
					particleManager.GetSpawnerData("OverclockShadows"), THGame.GetGameplay().GetGridEffect());
				mOverclockShadowSpawner.SetEmissionScale(0);

				// The ghost particles get a plugin built from the hero sprite, so spawned ghosts
				// copy the sprite's current frame and trail as after-images of the pose.
				THParticleBuffer buffer = mOverclockGhostSpawner.GetBuffer();
				THMatchCurrentFrameParticlePlugin plugin = new THMatchCurrentFrameParticlePlugin((THSprite)mSprite);
				buffer.AddPostSpawnPlugin(plugin);
			}
			else if (save.IsAcquired("BlackCoat"))
			{
				mGlitchTeleportLevel = THGlitchTeleportLevel.AirTeleport;
			}
			else if (save.IsAcquired("GlitchTeleport"))
			{
				mGlitchTeleportLevel = THGlitchTeleportLevel.WallTeleport;
			}
		}

		/// <summary>
		/// Gravity and jump values come from the save data, so changes there affect the hero's
		/// physics straight away.
		/// </summary>
		public override float GetGravity()
		{
			return mSaveData.GetTraceGravity();
		}

		public override float GetJumpReleaseGravity()
		{
			return mSaveData.GetTraceJumpReleaseGravity();
		}

		public override float GetInitialJumpVelocity()
		{
			return mSaveData.GetTraceJumpVelocity();
		}

		internal void SetDroneFiring(bool onoff)
		{
			mDroneFiring = onoff;
		}

		public bool GetDroneFiring()
		{
			return mDroneFiring;
		}

		/// <summary>
		/// No duplicate check is made here; RemoveGlitchedFollower removes only the first matching
		/// entry.
		/// </summary>
		internal void AddGlitchedFollower(THCreature creature)
		{
			mGlitchedFollowers.Add(creature);
		}

		internal void RemoveGlitchedFollower(THCreature creature)
		{
			if (mGlitchedFollowers.Contains(creature))
			{
				mGlitchedFollowers.Remove(creature);
			}
		}

		/// <summary>
		/// Boosts the sixth weapon in mWeapons once, saving its original values first. A second
		/// call while active does nothing, and with fewer than six weapons nothing changes.
		/// Example: damage 10 with 5 per level becomes 20 and 10; projectile scale 1 becomes 3;
		/// particle lifespan 12 becomes 32.
		/// </summary>
		internal void DoMissingNoGlitch()
		{
			if(mMissingNoGlitch == false && mWeapons.Count >= 6)
			{
				mMissingNoGlitch = true;

				THWeaponData weaponData = mWeapons[5].mWeaponData;

				// A new THWeaponData is filled field by field so the saved values stay independent
				// of the boosted weapon data.
				mPreviousWeaponData = new THWeaponData();
				mPreviousWeaponData.mCollidesWithTiles = weaponData.mCollidesWithTiles;
				mPreviousWeaponData.mProjectileScale = weaponData.mProjectileScale;
				mPreviousWeaponData.mDetonationScale = weaponData.mDetonationScale;
				mPreviousWeaponData.mMuzzleFlashScale = weaponData.mMuzzleFlashScale;
				mPreviousWeaponData.mWidth = weaponData.mWidth; 
				mPreviousWeaponData.mParticleAdditionalScale = weaponData.mParticleAdditionalScale;
				mPreviousWeaponData.mParticleAdditionalLifeSpan = weaponData.mParticleAdditionalLifeSpan;
				mPreviousWeaponData.mDamage = weaponData.mDamage;
				mPreviousWeaponData.mDamagePerLevel = weaponData.mDamagePerLevel;

				weaponData.mCollidesWithTiles = false;
				weaponData.mProjectileScale *= 3.0f;
				weaponData.mDetonationScale *= 3.0f;
				weaponData.mMuzzleFlashScale *= 3.0f;
				weaponData.mWidth *= 3.0f;
				weaponData.mParticleAdditionalScale = 1.0f;
				weaponData.mParticleAdditionalLifeSpan += 20.0f;
				weaponData.mDamage *= 2;
				weaponData.mDamagePerLevel *= 2;
			}
		}

		/// <summary>
		/// Undoes DoMissingNoGlitch. The flag and the saved copy are cleared even if the weapon
		/// list has shrunk below six, in which case there is nothing to restore. OnRoomExit calls
		/// it, so the boost lasts at most until the hero leaves the room.
		/// </summary>
		internal void RemoveMissingNoGlitch()
		{
			if(mMissingNoGlitch == true)
			{
				mMissingNoGlitch = false;

				if(mWeapons.Count >= 6)
				{
					THWeaponData weaponData = mWeapons[5].mWeaponData;
					weaponData.mCollidesWithTiles = mPreviousWeaponData.mCollidesWithTiles;
					weaponData.mProjectileScale = mPreviousWeaponData.mProjectileScale;
					weaponData.mDetonationScale = mPreviousWeaponData.mDetonationScale;
					weaponData.mMuzzleFlashScale = mPreviousWeaponData.mMuzzleFlashScale;
					weaponData.mWidth = mPreviousWeaponData.mWidth;
					weaponData.mParticleAdditionalScale = mPreviousWeaponData.mParticleAdditionalScale;
					weaponData.mParticleAdditionalLifeSpan = mPreviousWeaponData.mParticleAdditionalLifeSpan;
					weaponData.mDamage = mPreviousWeaponData.mDamage;
					weaponData.mDamagePerLevel = mPreviousWeaponData.mDamagePerLevel;
				}

				mPreviousWeaponData = null;
			}
		}

		/// <summary>
		/// Places followers in the new room: OnRoomExit stored each one's position relative to the
		/// old camera, and here that offset is added to the new camera position, clamped to the
		/// room. Followers whose collision rectangle is not fully inside the room's pixel bounds
		/// are killed; the rest are added to the room if it does not already hold them.
		/// </summary>
		public override void OnRoomEnter(THRoom room)
		{
			base.OnRoomEnter(room);

			// Deaths are collected first and applied after the loop, so Die is never called while
			// mGlitchedFollowers is being enumerated.
			List<THCreature> toRemove = null;

			foreach(THCreature creature in mGlitchedFollowers)
			{
				// The camera position is clamped to the room so the stored offsets map onto a
				// camera placement valid for the room just entered.
				Vector2 camPos = THGame.GetGameplay().GetCamera().GetPosition();
				camPos = THGame.GetGameplay().GetCamera().ClampToRoomPixels(camPos, room);
				
				Vector2 creaturePos = creature.GetPosition();
				creaturePos += camPos;

				creature.SetPosition(creaturePos);

				Rectangle roomBounds = room.GetPixelBounds();
				if(roomBounds.Contains((Rectangle)creature.GetWorldCollisionBounds().CreateBoundingRect()) == false)
				{
					if(toRemove == null)
					{
						toRemove = new List<THCreature>();
					}
					toRemove.Add(creature);
				}
				else
				{
					if(room.ContainsCreature(creature) == false)
					{
						room.AddCreatureImmediate(creature);
					}
				}
			}

			if(toRemove != null)
			{
				foreach(THCreature removeMe in toRemove)
				{
					removeMe.Die();
				}
			}
		}

		/// <summary>
		/// Converts each follower's world position to an offset from the camera before the room
		/// changes; OnRoomEnter converts it back. The two calls must be paired, or followers end up
		/// displaced by a whole camera position.
		/// </summary>
		public override void OnRoomExit(THRoom room)
		{
			base.OnRoomExit(room);

			RemoveMissingNoGlitch();

			foreach (THCreature creature in mGlitchedFollowers)
			{
				Vector2 creaturePos = creature.GetPosition();
				creaturePos -= THGame.GetGameplay().GetCamera().GetPosition();
				creature.SetPosition(creaturePos);
			}
		}

		/// <summary>
		/// Empties the follower list so creatures from a closed area are not carried into the next
		/// one.
		/// </summary>
		internal void OnAreaShutdown()
		{
			mGlitchedFollowers.Clear();
		}

		/// <summary>
		/// A tool can fire only when the hero is alive, unpaused, not stunned, has a tool, both the
		/// tool and the current state allow firing, no weapon was fired this frame, and the tool
		/// cooldown has run out.
		/// </summary>
		public override bool CanUseTool()
		{
			if(mIsAlive && 
				mPaused == false && 
				GetInputPaused() == false && 
				mDamageStunFrames == 0 && 
				mCurrentTool != null && 
				mCurrentTool.CanFire() && 
				mCurrentState.CanFire() &&
				mFiredWeaponThisFrame == false)
			{
				if(mToolCoolDown > 0)
				{
					return false;
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Teleporting needs the hero alive, input not paused, no damage stun, and any state except
		/// hatching.
		/// </summary>
		public bool CanTeleport()
		{
			return (mIsAlive && 
				GetInputPaused() == false &&
				mDamageStunFrames == 0 && 
				(mCurrentState != mHatchState));
		}

		internal void UpdateTendrils(float elapsedFrames)
		{
			if(mTendrils != null)
			{
				mTendrils.Update(elapsedFrames);
			}
		}

		/// <summary>
		/// Scales damage by the difficulty multiplier and truncates toward zero: 3 damage with a
		/// 1.5 multiplier becomes 4 (4.5 truncated), and 1 damage at 0.5 becomes 0.
		/// </summary>
		public override void SubtractHitPoints(int damage)
		{
			damage = (int)(damage * THGame.mGame.GetCurrentSave().GetEnemyDamageDifficultyMultiplier());
			mSaveData.SubtractHitPoints(damage);
		}

		/// <summary>
		/// The nose sits 20 pixels above the position when crouching or crawling and 27 pixels
		/// above otherwise.
		/// </summary>
		public override Vector2 GetNosePosition()
		{
			Vector2 nosePosition = mPosition;
			if(mCurrentState == mCrouchState || mCurrentState == mCrawlState)
			{
				nosePosition.Y -= 20;
			}
			else
			{
				nosePosition.Y -= 27;
			}
			return nosePosition;
		}

		public override int GetHitPoints()
		{
			return mSaveData.GetHitPoints();
		}

		public override int GetMaxHitPoints()
		{
			return mSaveData.GetMaxHitPoints();
		}

		/// <summary>
		/// Direct damage that skips the base damage path and gives no knockback. It is ignored
		/// while dead, while the shield is fully ACTIVE, or during invincibility frames. At zero
		/// hit points the hero is put in the wound state without knockback and death begins;
		/// otherwise only the damage flash plays.
		/// </summary>
		public override THDamageResult LeechDamage(int damage)
		{
			if(mIsAlive && mForceShieldState != THForceShieldState.ACTIVE && mInvincibilityFrames <= 0)
			{
				SubtractHitPoints(damage);

				if(GetHitPoints() <= 0)
				{
					mWoundState.Init(this, THCollisionDirs.None, false);
					mCurrentState = mWoundState;
					
					BeginDeath();
					return THDamageResult.DIED;
				}

				SetDamageFlashFrames(mMaxDamageFlashFrames);
				return THDamageResult.WOUNDED;
			}

			return THDamageResult.NONE;
		}

		/// <summary>
		/// Damage is blocked only in the ACTIVE shield state; during fade-in or fade-out the base
		/// damage path still runs. Any real hit interrupts a wall teleport in progress and puts the
		/// hero in the wound state, pushed according to collisionDir.
		/// </summary>
		public override THDamageResult TakeDamage(THWeapon weapon, THCharacter attacker, ref THCollisionResults collisionResults, THCollisionDirs collisionDir)
		{
			THDamageResult result = THDamageResult.NONE;

			if(mForceShieldState != THForceShieldState.ACTIVE)
			{
				result = base.TakeDamage(weapon, attacker, ref collisionResults);
				if(result != THDamageResult.NONE)
				{
					if(mTeleportState == THGlitchTeleportState.TELEPORT_IN_PROGRESS)
					{
						mWallTeleportState.Interrupt();
					}

					mSprite.PlayAnimation("Wound", true);
					mWoundState.Init(this, collisionDir, true);
					mCurrentState = mWoundState;
				}
			}
			
			return result;
		}

		/// <summary>
		/// FirstDeath is a save key point, so mFirstDeath is true only on the death that first
		/// records it. The drone is told only when this hero is not the current gameplay hero.
		/// </summary>
		public override void Die()
		{
			base.Die();

			mDiedThisGame = true;

			if (THGame.mGame.GetCurrentSave().IsCompleted("FirstDeath") == false)
			{
				THGame.mGame.GetCurrentSave().AddKeyPoint("FirstDeath");
				mFirstDeath = true;
			}
			else
			{
				mFirstDeath = false;
			}

			if(THGame.GetGameplay().GetHero() != this)
			{
				THGame.GetGameplay().GetDrone().OnTraceDeath();
			}
		}

		/// <summary>
		/// Skips the wound state and goes straight to death; the IsDying check keeps a second call
		/// from restarting the death animation and sound.
		/// </summary>
		public override void InstaKill()
		{
			if(mIsAlive && !IsDying())
			{
				BeginDeath();
				mDeathSound.Play();
				mSprite.PlayAnimation("Death", true);
				SetState(mDeathState);
			}
		}

		public override void AddHitPoints(int hitPoints)
		{
			mSaveData.AddHitPoints(hitPoints);
		}

		internal void RetractDrill()
		{
			if(mDrill != null)
			{
				mDrill.Retract();
			}
		}

		/// <summary>
		/// From swing or reel-in, the hero leaves via ExitSwing into a falling jump. From latch,
		/// the grapple is released and the idle state is entered and updated once in the same
		/// frame, so the new state takes effect before drawing.
		/// </summary>
		internal void DetachGrapple(float elapsedFrames)
		{
			if(mCurrentState == mGrappleSwingState || mCurrentState == mGrappleReelInState)
			{
				mGrapple.GetDetachSound().Play();
				mCurrentState = THTraceGrappleSwingState.ExitSwing(this, THJumpSubState.FALL, elapsedFrames);
			}
			else if(mCurrentState == mGrappleLatchState)
			{
				mGrapple.GetDetachSound().Play();
				mGrapple.Detach();
				mSprite.PlayAnimation("IdleAggro", true);
				mCurrentState = mIdleState.Init(this);
				mCurrentState = mCurrentState.Update(elapsedFrames);
			}
		}

		/// <summary>
		/// Reacts to a grapple hook catching. ElevateToTerrain may move mPosition through the ref
		/// argument. When it returns false, the hero hangs: aiming straight up reels in, any other
		/// aim swings. When it returns true, the hero is on terrain and enters the latch state. The
		/// method always returns true.
		/// </summary>
		public bool GrappleLatch()
		{
			int numTilesElevated;
			if (THRectanglePhysics.ElevateToTerrain(THGame.GetGameplay().GetCurrentRoom(),
					ref mPosition, 
					mSprite.GetLocalCollisionBounds().CreateBoundingRect(),
					true, true, out numTilesElevated, this) == false)
			{
				if (GetAimingDir() == THAimingDirs.U)
				{
					mCurrentState = mGrappleReelInState.Init(this, false);
				}
				else
				{
					mCurrentState = mGrappleSwingState.Init(this, false);
				}
			}
			else
			{
				mCurrentState = mGrappleLatchState.Init(this);
			}

			return true;
		}

		public bool AutoGrappleAim()
		{
			return mAutoGrappleAim;
		}

		/// <summary>
		/// After the base aim update, diagonal-down, up or down aims switch off auto grapple aim.
		/// While it is on and the grapple is active, aim is forced to the up-diagonal. Otherwise
		/// auto aim turns back on whenever LockPosition is not held.
		/// </summary>
		public override void UpdateAimingDir(float elapsedFrames)
		{
			base.UpdateAimingDir(elapsedFrames);

			if(mAimingDir == THAimingDirs.DH || mAimingDir == THAimingDirs.U || mAimingDir == THAimingDirs.D)
			{
				mAutoGrappleAim = false;
			}

			if (mGrapple != null && mAutoGrappleAim && mGrapple.IsActive())
			{
				mAimingDir = THAimingDirs.UH;
			}
			else
			{
				if (mInput.ActionDown(THInputActions.LockPosition) == false)
				{
					mAutoGrappleAim = true;
				}
			}
		}

		internal void SetGlitchTeleportState(THGlitchTeleportState state)
		{
			mTeleportState = state;
		}

		public THGlitchTeleportState GetGlitchTeleportState()
		{
			return mTeleportState;
		}

		public THGlitchTeleportLevel GetGlitchTeleportLevel()
		{
			return mGlitchTeleportLevel;
		}

		public bool DoingWallGlitchTeleportVisuals()
		{
			return (mTeleportVisualTicks > 0);
		}

		/// <summary>
		/// Air and overclock visuals share the same cooldown counter, so the level decides which of
		/// the two draws.
		/// </summary>
		public bool DoingAirGlitchTeleportVisuals()
		{
			return (mGlitchTeleportLevel == THGlitchTeleportLevel.AirTeleport && mAirTeleportCooldownTicks > 0);
		}

		public bool DoingOverclockVisuals()
		{
			return (mGlitchTeleportLevel == THGlitchTeleportLevel.Overclock && mAirTeleportCooldownTicks > 0);
		}

		public float GetWallTeleportChargePercent()
		{
			return Math.Min(mWallTeleportTicks / 60.0f, 1.0f);
		}

		public float GetWallTeleportVisualPercent()
		{
			return Math.Min(mTeleportVisualTicks / 60.0f, 1.0f);
		}

		/// <summary>
		/// Fraction of the visual cooldown left, clamped to 0 to 1 and then squared so the effect
		/// fades quickly: half the frames remaining gives 0.25. It can stay at 1 for the first part
		/// of the cooldown if the cooldown is longer than the visual window.
		/// </summary>
		public float GetAirTeleportVisualPercent()
		{
			float max = 0f;
			float result = (mAirTeleportCooldownTicks - max) / THTraceFlags.AIR_TELEPORT_VISUAL_COOLDOWN_FRAMES;
			result = MathHelper.Clamp(result, 0, 1.0f);
			result = (float)Math.Pow(result, 2.0f);
			return result;
		}

		/// <summary>
		/// Linear fraction of the full air-teleport cooldown still remaining, clamped to 0 to 1;
		/// DrawOverclock passes it to the shader as OverclockAmount.
		/// </summary>
		public float GetOverclockPercent()
		{
			float max = 0;
			float result = (mAirTeleportCooldownTicks - max) / THTraceFlags.AIR_TELEPORT_COOLDOWN_FRAMES;
			result = MathHelper.Clamp(result, 0, 1.0f);
			return result;
		}

		/// <summary>
		/// Tests a one-pixel step toward the held direction (left if Left is down, else right) and
		/// reports a wall hit on that side. It always returns false when the current state says the
		/// hero is airborne. It assumes mCurrentState is a THTraceState.
		/// </summary>
		private bool GroundedAndPressingAgainstWall(float elapsedFrames)
		{
			bool grounded = ((THTraceState)mCurrentState).GetGrounded();

			//Checking if you're pressing against a wall instead of just grounded because maybe
			//it's better to not allow glitch speed against walls when on ground?
			if (grounded)
			{
				Vector2 delta = Vector2.Zero;
				if (mInput.ActionDown(THInputActions.Left))
				{
					delta.X = -1.0f;
				}
				else
				{
					delta.X = 1.0f;
				}

				THCollisionResults results;
				if(THRectanglePhysics.ComputeCharacterVersusRoomCollision(this, 
					THGame.GetGameplay().GetCurrentRoom(), 
					mPosition, 
					mSprite.GetLocalCollisionBounds(), 
					delta, 
					elapsedFrames, 
					grounded, 
					out results) == true)
				{
					if(delta.X < 0 && (results.mCollisionDirs & THCollisionDirs.Left) != 0)
					{
						return true;
					}
					else if(delta.X > 0 && (results.mCollisionDirs & THCollisionDirs.Right) != 0)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Drives the charged wall teleport. A double-tap against a wall while grounded starts it.
		/// Holding the double-tap charges it for 60 frames, and then the wall teleport state is
		/// entered. Releasing earlier finishes and resets it. The whole input block is skipped
		/// while a teleport is in progress or paused, but the visual and sound section below still
		/// runs every frame.
		/// </summary>
		private void UpdateWallTeleport(float elapsedFrames)
		{
			if (mTeleportState != THGlitchTeleportState.TELEPORT_IN_PROGRESS &&
				mPaused == false &&
				mInput.GetPaused() == false)
			{
				if(mInput.ActionDoubleTapPressed(THInputActions.Left) || mInput.ActionDoubleTapPressed(THInputActions.Right))
				{
					if (mInput.ActionDown(THInputActions.LockPosition) == false)
					{
						if (CanTeleport() && GroundedAndPressingAgainstWall(elapsedFrames))
						{
							THGame.mGame.mAudio.mWallTeleportBeginSound.Play();
							mTeleportState = THGlitchTeleportState.TELEPORT_BEGIN;
							THGame.GetGameplay().GetHUD().GetWallTeleportUI().Show();
						}
					}
				}

				// BEGIN and CHARGING are set to FINISHED each frame unless the double-tap is still
				// held and the wall conditions still hold. So a single frame of release cancels
				// the charge, and BEGIN set just above moves to CHARGING in the same frame.
				if (mTeleportState == THGlitchTeleportState.TELEPORT_BEGIN || mTeleportState == THGlitchTeleportState.TELEPORT_CHARGING)
				{
					mTeleportState = THGlitchTeleportState.TELEPORT_FINISHED;

					if (mInput.ActionDoubleTapDown(THInputActions.Left) || mInput.ActionDoubleTapDown(THInputActions.Right))
					{
						if (CanTeleport() && GroundedAndPressingAgainstWall(elapsedFrames))
						{
							mTeleportState = THGlitchTeleportState.TELEPORT_CHARGING;
							THGame.mGame.mAudio.mWallTeleportChargeSound.Resume();
						}
					}
				}

				if (mTeleportState == THGlitchTeleportState.TELEPORT_CHARGING)
				{
					mWallTeleportTicks += elapsedFrames;
					mTeleportVisualTicks += elapsedFrames;

					// Example: holding for 60 frames at one frame per update reaches the
					// threshold. Both counters are pinned to 60 so the visual starts its decay
					// from full strength.
					if (mWallTeleportTicks >= 60.0f)
					{
						mTeleportVisualTicks = mWallTeleportTicks = 60.0f;
						mTeleportState = THGlitchTeleportState.TELEPORT_IN_PROGRESS;
						mCurrentState = mWallTeleportState.Init(this);
						THGame.GetGameplay().GetHUD().GetWallTeleportUI().OnSuccess();
					}
				}
				else if (mTeleportState == THGlitchTeleportState.TELEPORT_FINISHED)
				{
					mWallTeleportTicks = 0;
					THGame.GetGameplay().GetHUD().GetWallTeleportUI().StartHide();
					mTeleportState = THGlitchTeleportState.TELEPORT_NONE;
				}
				else if (mTeleportVisualTicks > 0)
				{
					// Decays four times faster than it grew: a full 60-tick visual drains in 15
					// frames, and the charge sound is paused once it reaches zero.
					mTeleportVisualTicks -= elapsedFrames * 4;
					if (mTeleportVisualTicks < 0)
					{
						mTeleportVisualTicks = 0;
						THGame.mGame.mAudio.mWallTeleportChargeSound.Pause();
					}
				}
			}

			float visualPercent = GetWallTeleportVisualPercent();

			if (visualPercent > 0)
			{
				// The ghost offset direction follows the aim angle every frame while visuals are
				// showing.
				mTeleportVisualDir = GetAimingAngle();

				THGame.mGame.mAudio.mWallTeleportChargeSound.SetVolume(visualPercent);
				THGame.mGame.mAudio.mWallTeleportChargeSound.SetPitch(visualPercent);

				mStaticOffsetRandomizeFrames += elapsedFrames;
				if (mStaticOffsetRandomizeFrames >= 8)
				{
					// mStaticOffset gets two values in the 0 to 1 range; the draw methods pass it
					// to the shader and use it to pick an 8-pixel-aligned spot in the tile set
					// texture.
					mStaticOffsetRandomizeFrames = THGame.mGame.GetDateTimeRandom().Next(0, 8);
					mStaticOffset = new Vector2((float)THGame.mGame.GetDateTimeRandom().NextDouble(), (float)THGame.mGame.GetDateTimeRandom().NextDouble());
				}

				// The screen distortion chance is refreshed at most once per frame of elapsed
				// time; on the wall path it is half the visual percent, so at most 0.5.
				mTeleportVisualIntervalTicks -= elapsedFrames;
				if (mTeleportVisualIntervalTicks <= 0)
				{
					mTeleportVisualIntervalTicks = 1.0f;
					float chance = GetWallTeleportVisualPercent();
					chance *= 0.5f;
					THGame.GetGameplay().SetScreenDistortionChanceAdder(chance);
				}
			}
			else
			{
				THGame.GetGameplay().SetScreenDistortionChanceAdder(0);
			}
		}

		/// <summary>
		/// Test used for overclock destinations, against both tiles and creatures. Impassable tiles
		/// block, except damageable ones, which block only when they are force fields; other
		/// breakable tiles are allowed so the overclock can destroy them. Living creatures block
		/// only with a rectangle collider, or a rectangle child of a multi collider, that has flag
		/// bit 4 set.
		/// </summary>
		bool OverclockCollides(THRoom room, Vector2 position, THCollidable localBounds)
		{
			THTileMap tileMap = room.GetTileMap();
			int width = tileMap.mWidthTiles;

			RectangleF rectF = localBounds.CreateBoundingRect(); //local

			RectangleF moveBoxF = rectF;
			// The local bounds are offset to the candidate position, so moveBoxF is in world space
			// like the creature rectangles compared below.
			moveBoxF.Offset(position);

			int minX, maxX, minY, maxY;
			tileMap.GetTileRange(moveBoxF, out minX, out maxX, out minY, out maxY);

			// Check for tiles
			for (int y = minY; y <= maxY; y++)
			{
				for (int x = minX; x <= maxX; x++)
				{
					// Tile index is row-major: for a 40-tile-wide map, tile (3, 2) is index 83.
					int idx = y * width + x;

					if (tileMap.GetPassable(idx) == false)
					{
						if (tileMap.GetDamageable(idx))
						{
							if (tileMap.GetProperties(idx).mType == THMapObjectType.ForceField)
							{
								return true;
							}
						}
						else
						{
							return true;
						}
					}
				}
			}

			// check for creatures
			List<THGameObject> creatures = room.GetCreatures();
			foreach (THGameObject gameObject in creatures)
			{
				THCreature creature = (THCreature)gameObject;
				if (creature.IsDyingOrDead() == false)
				{
					THBaseSprite sprite = creature.GetSprite();
					if (sprite != null)
					{
						THCollidable worldBounds = sprite.GetWorldCollisionBounds();
						if (worldBounds.mType == THCollidableType.RECTANGLE)
						{	// Check collision flags
							if ((worldBounds.mCollisionFlags & 4) != 0)
							{
								RectangleF bounds = worldBounds.CreateBoundingRect(); // world
								if (bounds.Intersects(moveBoxF) == true)
								{
									return true;
								}
							}
						}
						else if (worldBounds.mType == THCollidableType.MULTI)
						{
							// Check collision flags
							THCollidable[] childCollidables = worldBounds.GetChildCollidables();
							foreach (THCollidable childCollidable in childCollidables)
							{
								if (childCollidable.mType == THCollidableType.RECTANGLE && (childCollidable.mCollisionFlags & 4) != 0) // Check collision flags
								{
									RectangleF rectBoundsF = childCollidable.CreateBoundingRect(); // world
									if (rectBoundsF.Intersects(moveBoxF) == true)
									{
										return true;
									}
								}
							}
						}
					}
				}
			}

			return false;
		}

		public bool LastTeleportFailed()
		{
			return mLastTeleportFailed;
		}

		/// <summary>
		/// Handles both the air teleport and the overclock dash. A double-tap in any of eight
		/// directions, outside cooldown and with no position lock, moves the hero up to distance
		/// pixels. Up to 16 spots are searched, from full distance back toward the start, for one
		/// that does not collide. Overclock also damages creatures and tiles along the path and
		/// leaves ghost particles. Afterwards the cooldown counts down, and overclock keeps
		/// breaking tiles around the body early in it.
		/// </summary>
		private void UpdateAirTeleportAndOverclock(float elapsedFrames, float distance)
		{
			if(mTeleportState != THGlitchTeleportState.AIR_TELEPORT_COOLDOWN && 
				mPaused == false && 
				mInput.GetPaused() == false &&
				(mInput.ActionDoubleTapPressed(THInputActions.Left) ||
				mInput.ActionDoubleTapPressed(THInputActions.Right) ||
				mInput.ActionDoubleTapPressed(THInputActions.Up) ||
				mInput.ActionDoubleTapPressed(THInputActions.Down) ||
				mInput.ActionDoubleTapPressed(THInputActions.Up|THInputActions.Left) || 
				mInput.ActionDoubleTapPressed(THInputActions.Up|THInputActions.Right) || 
				mInput.ActionDoubleTapPressed(THInputActions.Down|THInputActions.Left) ||
				mInput.ActionDoubleTapPressed(THInputActions.Down|THInputActions.Right)) &&
				mInput.ActionDown(THInputActions.LockPosition) == false &&
				CanTeleport())
			{
				// The ghost direction is the negative aim angle; the air-teleport ghosts
				// themselves are placed between mAirTeleportStart and the current position in
				// DrawAirTeleport.
				mTeleportVisualDir = -GetAimingAngle();
				mAirTeleportCooldownTicks = THTraceFlags.AIR_TELEPORT_COOLDOWN_FRAMES;
				mTeleportState = THGlitchTeleportState.AIR_TELEPORT_COOLDOWN;
				THGame.GetGameplay().GetHUD().GetWallTeleportUI().Show();

				mAirTeleportStart = mPosition;

				THCollidable collidableBounds = mSprite.GetLocalCollisionBounds();

				// Diagonal combinations are tested before the single directions, so a diagonal
				// double-tap is not read as just its horizontal or vertical part.
				Vector2 delta = Vector2.Zero;

				//Dictates direction, unlike the normal wall teleport which is dependent on facing
				if(mInput.ActionDoubleTapPressed(THInputActions.Up|THInputActions.Left))
				{
					delta.X = -1;
					delta.Y = -1;
				}
				else if(mInput.ActionDoubleTapPressed(THInputActions.Up|THInputActions.Right))
				{
					delta.X = 1;
					delta.Y = -1;
				}
				else if (mInput.ActionDoubleTapPressed(THInputActions.Down | THInputActions.Left))
				{
					delta.X = -1;
					delta.Y = 1;
				}
				else if (mInput.ActionDoubleTapPressed(THInputActions.Down | THInputActions.Right))
				{
					delta.X = 1;
					delta.Y = 1;
				}
				else if(mInput.ActionDoubleTapPressed(THInputActions.Left))
				{
					delta.X = -1;
				}
				else if(mInput.ActionDoubleTapPressed(THInputActions.Right))
				{
					delta.X = 1;
				}
				else if(mInput.ActionDoubleTapPressed(THInputActions.Up))
				{
					delta.Y = -1;
				}
				else if(mInput.ActionDoubleTapPressed(THInputActions.Down))
				{
					delta.Y = 1;
				}

				// Normalising makes diagonals travel the same distance as straight moves: (1, -1)
				// becomes about (0.707, -0.707) before scaling.
				delta.Normalize();

				delta *= distance;

				Vector2 teleportPosition = mPosition + delta;

				int numTries = 16;
				bool collides = false;
				if (mGlitchTeleportLevel == THGlitchTeleportLevel.AirTeleport)
				{
					do
					{
						// Tries run from ratio 16/16 down to 1/16 of the full move; the start
						// position (ratio 0) is never tested. If the first spot is clear, the loop
						// breaks with numTries at 15.
						float ratio = numTries / 16.0f;
						teleportPosition = Vector2.Lerp(mPosition, mPosition + delta, ratio);

						THCollisionResults collisionResults;
						collides = THRectanglePhysics.ComputeCharacterVersusRoomCollision(this,
							THGame.GetGameplay().GetCurrentRoom(),
							teleportPosition, collidableBounds, Vector2.Zero, elapsedFrames, true, out collisionResults);

						--numTries;
						if (collides == false)
						{
							break;
						}
					} while (numTries > 0);
				}
				else if(mGlitchTeleportLevel == THGlitchTeleportLevel.Overclock)
				{
					// The jump state is told about the dash before the position changes.
					if(mCurrentState == mJumpState)
					{
						mJumpState.OnAirTeleport();
					}
					do
					{
						float ratio = numTries / 16.0f;
						teleportPosition = Vector2.Lerp(mPosition, mPosition + delta, ratio);

						collides = OverclockCollides(THGame.GetGameplay().GetCurrentRoom(), teleportPosition, collidableBounds);

						--numTries;
					} while (collides && numTries > 0);
				}

				// When all 16 spots collide, numTries ends at 0 and the hero stays in place;
				// mLastTeleportFailed records this for LastTeleportFailed.
				if(numTries == 0)
				{
					teleportPosition = mPosition;
					mLastTeleportFailed = true;
				}
				else
				{
					mLastTeleportFailed = false;
				}

				// Only the air teleport level signals a failure. An overclock with no clear spot
				// still runs the damage sweep below from the start position.
				if(mGlitchTeleportLevel == THGlitchTeleportLevel.AirTeleport && mLastTeleportFailed)
				{
					THGame.GetGameplay().GetHUD().GetWallTeleportUI().OnFailure();
					THGame.mGame.mAudio.mWallTeleportFailureSound.Play();
					SetDamageFlashFrames(87);
				}
				else
				{
					if(mGlitchTeleportLevel == THGlitchTeleportLevel.Overclock)
					{
						// 25 frames of invincibility cover the dash, and the damage sweep runs in
						// the same frame.
						mInvincibilityFrames = 25;
						
						numTries += 1; //Start on the first good frame again.
						
						// Example: the first spot is clear, so numTries is 15, which becomes 16.
						// The sweep then stamps 17 positions from ratio 16/16 down to 0/16, and
						// alpha runs from 1.0 at the destination to 0.2 at the start.
						float initialTries = numTries;

						THCollidable worldCollidableBounds = collidableBounds;

						// Damage bounds are 6 pixels larger in each half-extent than the body, so
						// creatures just beside the path are hit too.
						worldCollidableBounds.mExtents.X += 6;
						worldCollidableBounds.mExtents.Y += 6;

						//for the "ghost" we want to grab the full graphics frame
						RectangleF worldColorBounds = mSprite.GetVisualBoundsOffset(); ;

						mOverclockGhostSpawner.SetEmissionScale(1.0f);
						mOverclockHighlightSpawner.SetEmissionScale(1.0f);
						mOverclockSquaresSpawner.SetEmissionScale(1.0f);
						mOverclockShadowSpawner.SetEmissionScale(1.0f);

						do
						{
							float ratio = numTries / 16.0f;
							Vector2 ghostLerpPosition = Vector2.Lerp(mPosition, mPosition + delta, ratio);

							THCollidable damageBounds = worldCollidableBounds;
							damageBounds.mCenter += ghostLerpPosition;

							THCollidable destroyBounds = collidableBounds;
							// The tile-destroy box is raised by one pixel so it does not overlap
							// the floor tiles the body rests on.
							destroyBounds.mCenter.Y -= 1; //X should be unmodifed.
							destroyBounds.mCenter += ghostLerpPosition;

							mOverclockWeapon.ComputeAOECharacterCollisionAndDamage(this, mAllegiance, damageBounds);
							mOverclockTileDestroyer.DamageTilesInBounds(destroyBounds);

							float percent = MathHelper.Lerp(0.2f, 1.0f, numTries / initialTries);
							Vector4 tint = new Vector4(1.0f, 1.0f, 1.0f, percent);

							mOverclockGhostSpawner.SetPosition(ghostLerpPosition);
							mOverclockGhostSpawner.SetTint(tint);
							mOverclockGhostSpawner.Spawn(1, 0, 0);

							RectangleF highlightBounds = worldColorBounds; //copy
							highlightBounds.Offset(ghostLerpPosition);

							mOverclockHighlightSpawner.SetPosition(highlightBounds.Center);
							mOverclockHighlightSpawner.SetTint(tint);
							mOverclockHighlightSpawner.Spawn(1, 0, 0);

							mOverclockSquaresSpawner.SetPosition(highlightBounds.Center);
							mOverclockSquaresSpawner.SetTint(tint);
							mOverclockSquaresSpawner.Spawn(1, 0, 0);

							mOverclockShadowSpawner.SetPosition(highlightBounds.Center);
							mOverclockShadowSpawner.SetTint(tint);
							mOverclockShadowSpawner.Spawn(1, 0, 0);

							--numTries;
						} while (numTries >= 0);

						THGame.mGame.mAudio.mOverclockSound.Play();
					}
					else
					{
						THGame.mGame.mAudio.mAirTeleportSuccessSound.Play();
					}

					// The ground creature link is cleared before moving, so the hero is not
					// carried back by whatever it stood on.
					SetGroundCreature(null);

					SetPosition(teleportPosition);
					THGame.GetGameplay().GetHUD().GetWallTeleportUI().OnSuccess();
					// Camera smoothing is raised so the camera glides to the new position instead
					// of snapping; gradual disable then eases that smoothing off.
					THGame.GetGameplay().GetCamera().SetPositionSmoothing(30.0f);
					THGame.GetGameplay().GetCamera().SetGradualDisablePositionSmooth(true);

					DetachGrapple(elapsedFrames);

					if(mCurrentState == mGrappleSwingState || mCurrentState == mGrappleReelInState)
					{
						mGrapple.GetDetachSound().Play();
						mCurrentState = THTraceGrappleSwingState.ExitSwing(this, THJumpSubState.FALL, elapsedFrames);
					}
					else if(mCurrentState == mGrappleLatchState)
					{
						mGrapple.GetDetachSound().Play();
						mGrapple.Detach();
						mSprite.PlayAnimation("IdleAggro", true);
						mCurrentState = mIdleState.Init(this);
						mCurrentState = mCurrentState.Update(elapsedFrames);
					}
				}

				// The HUD panel shown at the start of the attempt begins hiding in the same frame,
				// whether the attempt succeeded or failed.
				THGame.GetGameplay().GetHUD().GetWallTeleportUI().StartHide();
			}
			else if(mTeleportState == THGlitchTeleportState.AIR_TELEPORT_COOLDOWN && mAirTeleportCooldownTicks > 0)
			{
				// Cooldown ends exactly at zero, the state returns to TELEPORT_NONE, and a new
				// double-tap can be read again.
				mAirTeleportCooldownTicks -= elapsedFrames;
				if (mAirTeleportCooldownTicks <= 0)
				{
					mAirTeleportCooldownTicks = 0;
					THGame.mGame.mAudio.mWallTeleportChargeSound.Pause();
					THGame.mGame.mAudio.mOverclockCooloffSound.Play();
					mTeleportState = THGlitchTeleportState.TELEPORT_NONE;
				}
				else if (mGlitchTeleportLevel == THGlitchTeleportLevel.Overclock && mAirTeleportCooldownTicks > 17.500)
				{
					THCollidable destroyBounds = mSprite.GetLocalCollisionBounds();
					destroyBounds.mExtents.X += 2;
					destroyBounds.mCenter.Y -= 1; //X should be unmodifed.
					destroyBounds.mCenter += mPosition;
					mOverclockTileDestroyer.DamageTilesInBounds(destroyBounds);
				}
			}

			// Visuals run off the squared cooldown fraction from GetAirTeleportVisualPercent; the
			// distortion chance here is the full percent, not halved as on the wall path.
			float visualPercent = GetAirTeleportVisualPercent();

			if (visualPercent > 0)
			{
				THGame.mGame.mAudio.mWallTeleportChargeSound.SetVolume(visualPercent);
				THGame.mGame.mAudio.mWallTeleportChargeSound.SetPitch(visualPercent);

				mStaticOffsetRandomizeFrames += elapsedFrames;
				if (mStaticOffsetRandomizeFrames >= 8)
				{
					mStaticOffsetRandomizeFrames = THGame.mGame.GetDateTimeRandom().Next(0, 8);
					mStaticOffset = new Vector2((float)THGame.mGame.GetDateTimeRandom().NextDouble(), (float)THGame.mGame.GetDateTimeRandom().NextDouble());
				}

				mTeleportVisualIntervalTicks -= elapsedFrames;
				if (mTeleportVisualIntervalTicks <= 0)
				{
					mTeleportVisualIntervalTicks = 1.0f;
					float chance = GetAirTeleportVisualPercent();
					THGame.GetGameplay().SetScreenDistortionChanceAdder(chance);
				}

				// Only overclock saves have these spawners. Their emission follows the hero at
				// full scale, tinted by the fading percent, until the visuals end and emission is
				// set back to 0.
				if(mOverclockGhostSpawner != null)
				{
					Vector4 tint = new Vector4(1.0f, 1.0f, 1.0f, visualPercent);
					mOverclockGhostSpawner.SetPosition(mPosition);
					mOverclockGhostSpawner.SetTint(tint);
					mOverclockGhostSpawner.SetEmissionScale(1.0f);

					RectangleF worldColorBounds = mSprite.GetVisualBounds();
					mOverclockHighlightSpawner.SetPosition(worldColorBounds.Center);
					mOverclockHighlightSpawner.SetTint(tint);
					mOverclockHighlightSpawner.SetEmissionScale(1.0f);

					mOverclockSquaresSpawner.SetPosition(worldColorBounds.Center);
					mOverclockSquaresSpawner.SetTint(tint);
					mOverclockSquaresSpawner.SetEmissionScale(1.0f);

					mOverclockShadowSpawner.SetPosition(worldColorBounds.Center);
					mOverclockShadowSpawner.SetTint(tint);
					mOverclockShadowSpawner.SetEmissionScale(1.0f);
				}
			}
			else
			{
				THGame.GetGameplay().SetScreenDistortionChanceAdder(0f);

				if(mOverclockGhostSpawner != null)
				{
					mOverclockGhostSpawner.SetEmissionScale(0f);
					mOverclockHighlightSpawner.SetEmissionScale(0f);
					mOverclockSquaresSpawner.SetEmissionScale(0f);
					mOverclockShadowSpawner.SetEmissionScale(0f);
				}
			}

			// The overclock weapon and tile destroyer are updated every frame at the hero's
			// position, as both fire and muzzle position, whether or not a dash happened.
			if(mGlitchTeleportLevel == THGlitchTeleportLevel.Overclock)
			{
				mOverclockWeapon.Update(elapsedFrames, true, this, mPosition, mPosition, mVelocity, 0, 0, mSprite.GetFlip());
				mOverclockTileDestroyer.Update(elapsedFrames, true, this, mPosition, mPosition, mVelocity, 0, 0, mSprite.GetFlip());

				// While more than 8.75 cooldown frames remain, living ghost particles deal
				// overclock weapon damage scaled by one quarter.
				if (mAirTeleportCooldownTicks > 35.0f / 4.0f)
				{
					THParticleBuffer particleBuffer = mOverclockGhostSpawner.GetBuffer();
					if (particleBuffer.GetAliveCount() > 0)
					{
						particleBuffer.ComputeDamage(this, mOverclockWeapon, 1.0f / 4.0f);
					}
				}
			}
		}

		/// <summary>
		/// Plays the drone deploy animation and forces the idle state. When crouching or crawling,
		/// the animation jumps to its last key frame so the hero appears standing at once rather
		/// than rising through the animation.
		/// </summary>
		public THTraceState EnterDroneControlAnimation()
		{
			mSprite.PlayAnimation("DeployDrone", true);
			if (mCurrentState == mCrawlState || mCurrentState == mCrouchState)
			{
				THSprite sprite = (THSprite)mSprite; //cast to access key frame count which is silly
				sprite.SetFrameIndex(sprite.GetKeyFrameCount() - 1);
			}
			SetState(mIdleState);
			return mIdleState;
		}

		/// <summary>
		/// ElevateToTerrain is run on a copy of the position, so the hero is not moved; its result
		/// decides only whether the standing or hatch animation plays. Turning on restarts fade-in
		/// from zero. Turning off starts fade-out from full (30 ticks) only when the shield is not
		/// already inactive.
		/// </summary>
		internal void ActivateForceShield(bool onoff)
		{
			Vector2 position = mPosition;

			int numElevatedTiles;
			bool success = THRectanglePhysics.ElevateToTerrain(THGame.GetGameplay().GetCurrentRoom(),
				ref position, mSprite.GetLocalCollisionBounds().CreateBoundingRect(), false, false, out numElevatedTiles, this);

			if(onoff == true)
			{
				mForceShieldFadeInTicks = 0f;
				mForceShieldState = THForceShieldState.FADEIN;
				mForceShieldSprite.SetVisible(true);
				THGame.mGame.mAudio.mSaveStationActivateSound.Play();

				if(success)
				{	//Force him to stand up, Decoy style ;-)
					EnterDroneControlAnimation();
				}
			}
			else if(mForceShieldState != THForceShieldState.INACTIVE)
			{
				mForceShieldFadeInTicks = 30.0f;
				mForceShieldState = THForceShieldState.FADEOUT;

				if(success)
				{
					mSprite.PlayAnimation("Hatch", true);
					mSprite.QueueAnimation("IdleAggro", 0);
				}
			}
		}

		/// <summary>
		/// Hides the shield at once, skipping the fade-out that ActivateForceShield(false) would
		/// run.
		/// </summary>
		internal void DisableForceShieldImmediate()
		{
			mForceShieldState = THForceShieldState.INACTIVE;
			mForceShieldSprite.SetVisible(false);
		}

		/// <summary>
		/// FADEIN counts as active here, although TakeDamage and LeechDamage block damage only in
		/// the ACTIVE state.
		/// </summary>
		public bool ForceShieldActive()
		{
			return (mForceShieldState == THForceShieldState.ACTIVE) || (mForceShieldState == THForceShieldState.FADEIN);
		}

		/// <summary>
		/// Advances the shield fade and keeps its sprite on the hero. Fade-in takes 30 frames to
		/// reach ACTIVE; fade-out takes 30 frames back to INACTIVE, then the sprite is hidden. The
		/// tint blends from black toward dark red by ticks / 30, so 15 ticks gives halfway.
		/// </summary>
		internal void UpdateForceShield(float elapsedFrames)
		{
			if(mForceShieldState != THForceShieldState.INACTIVE)
			{
				float visualPercent = 1.0f;
				if(mForceShieldState == THForceShieldState.FADEIN)
				{
					mForceShieldFadeInTicks += elapsedFrames;
					if (mForceShieldFadeInTicks > 30.0f)
					{
						mForceShieldFadeInTicks = 30.0f;
						mForceShieldState = THForceShieldState.ACTIVE;
					}

					visualPercent = mForceShieldFadeInTicks / 30.0f;
				}
				else if(mForceShieldState == THForceShieldState.FADEOUT)
				{
					mForceShieldFadeInTicks -= elapsedFrames;
					if (mForceShieldFadeInTicks < 0)
					{
						mForceShieldFadeInTicks = 0.0f;
						mForceShieldState = THForceShieldState.INACTIVE;
						mForceShieldSprite.SetVisible(false);
					}

					visualPercent = mForceShieldFadeInTicks / 30.0f;
				}

				Color color = Color.Lerp(Color.Black, Color.DarkRed, visualPercent);
				mForceShieldSprite.SetTint(color);

				mForceShieldSprite.SetPosition(mPosition);
				mForceShieldSprite.SetFlip(mSprite.GetFlip());

				mForceShieldSprite.Update(elapsedFrames);

				//Hack to ensure damage flash doesn't stop the force shield being visible during state events.
				if (mDamageFlashFrames < 2.0f)
				{
					mDamageFlashFrames += 2.0f;
				}
			}
		}

		/// <summary>
		/// Picks the tool whose action was pressed this frame, by fixed priority: grapple, drone
		/// gun, drill, address disruptor, glitch bomb. It equips that tool if it differs from the
		/// current one and the current one allows unequipping, and returns true. With no dedicated
		/// press, the base check decides.
		/// </summary>
		public override bool TryingToUseTool()
		{
			THWeapon weaponToUse = null;

			// Set the appropriate tool as the current tool
			if(mGrapple != null && mInput.ActionDepressed(THInputActions.Grapple))
			{
				weaponToUse = mGrapple;
			}
			else if (mDroneGun != null && mInput.ActionDepressed(THInputActions.Drone))
			{
				weaponToUse = mDroneGun;
			}
			else if(mDrill != null && mInput.ActionDepressed(THInputActions.Drill))
			{
				weaponToUse = mDrill;
			}
			else if(mGlitchRay != null && mInput.ActionDepressed(THInputActions.AddressDisruptor))
			{
				weaponToUse = mGlitchRay;
			}
			else if(mGlitchBomb != null && mInput.ActionDepressed(THInputActions.GlitchBomb))
			{
				weaponToUse = mGlitchBomb;
			}

			if(weaponToUse != null)
			{
				if(weaponToUse != mCurrentTool && mCurrentTool.CanUnequip())
				{
					// The save is updated together with the equipped tool so the choice persists.
					THGame.mGame.GetCurrentSave().SetCurrentTool(weaponToUse.mWeaponData.mName);
					THGame.GetGameplay().GetTrace().SetCurrentTool(weaponToUse);
				}

				return true;
			}

			return base.TryingToUseTool();
		}

		/// <summary>
		/// Handles menu keys; each screen opened returns at once, so only one UI state is pushed
		/// per frame. The menu takes precedence over the map, and the map over the item selector.
		/// </summary>
		protected override void UpdateUIInput()
		{
			if(THGame.mGame.mInput.ActionDepressed(THInputActions.Menu))
			{
				THPauseMenuState pauseMenu = new THPauseMenuState();
				THGame.mGame.AddUIState(pauseMenu);
				return;
			}

			if(THGame.mGame.mInput.ActionDepressed(THInputActions.Map))
			{
				THInventoryScreenState invScreen = new THInventoryScreenState(THGame.mGame.GetCurrentSave().mLastMapSubScreen);
				THGame.mGame.AddUIState(invScreen);
				return;
			}

			if(mCurrentWeapon != null && THGame.mGame.mInput.ActionDepressed(THInputActions.WeaponSelectUp | THInputActions.WeaponSelectDown | THInputActions.WeaponSelectLeft | THInputActions.WeaponSelectRight))
			{
				THItemSelectState newState = new THItemSelectState();
				THGame.mGame.AddUIState(newState);
				return;
			}

			// Ten quick-select slots map to ten consecutive single-bit action flags, starting at
			// 0x400000 and doubling per slot. Pressing the slot holding the current weapon
			// switches to the previous weapon instead, if one is recorded.
			int orKeys = 0x400000;
			for(int weaponSlot = 0; weaponSlot < 10; ++weaponSlot)
			{
				if(THGame.mGame.mInput.ActionDepressed((THInputActions)orKeys))
				{
					string weaponName = THGame.mGame.GetCurrentSave().GetWeaponQuickSelect(weaponSlot);
					if(string.IsNullOrEmpty(weaponName) == false)
					{
						if(weaponName == THGame.mGame.GetCurrentSave().mCurrentWeapon && string.IsNullOrEmpty(THGame.mGame.GetCurrentSave().mPreviousWeapon) == false)
						{
							weaponName = THGame.mGame.GetCurrentSave().mPreviousWeapon;
						}

						if(mCurrentWeapon.CanUnequip())
						{
							THGame.mGame.mAudio.mGenericSelectSound.Play();
							THGame.mGame.GetCurrentSave().SetCurrentWeapon(weaponName);
							THGame.GetGameplay().GetTrace().SetCurrentWeapon(weaponName);
						}
					}
					else
					{
						// An empty slot plays the invalid sound and shows a hint for 90 frames.
						THGame.mGame.mAudio.mGenericInvalidSound.Play();
						THGame.GetGameplay().GetHUD().SetHintText(THGame.mGame.GetText().GetText("WEAPON_QUICK_SELECT_ASSIGN_HINT"), 90.0f);
					}
				}

				orKeys <<= 1;
			}
		}

		/// <summary>
		/// Per-frame hero update. A swallowed hero just follows its captor and runs the base
		/// update. A hero not in the gameplay's current area and room is skipped entirely.
		/// Otherwise input is copied, cooldowns, aiming and triggers are updated, and the teleport
		/// path for the current level runs. Then come the base update, weapons and tools, and
		/// tendrils. Firing and the shield update come last.
		/// </summary>
		protected override void UpdateInternal(float elapsedFrames)
		{
			if(mSwallowCreature != null)
			{
				mPosition = mSwallowCreature.GetPosition() + mSwallowCreatureDelta;
				base.UpdateInternal(elapsedFrames);
				return;
			}

			if(mCurrentAreaName != THGame.GetGameplay().GetCurrentRoom().GetAreaMap().GetName() || 
				mCurrentRoomName != THGame.GetGameplay().GetCurrentRoom().GetName())
			{
				return;
			}
			
			if(mPaused)
			{
				mSprite.SetVisible(true);
			}
			else
			{
				if(mInput.GetPaused() == false)
				{
					// An input override replaces live input, and while it is set the menu and
					// quick-select keys are not read.
					if(mInputOverride != null)
					{
						mInput.CopyStateFrom(mInputOverride);
					}
					else
					{
						mInput.CopyStateFrom(THGame.mGame.mInput);
						UpdateUIInput();
					}
				}
				UpdateCoolDownAndInvincibility(elapsedFrames);
				UpdateAimingAndFacing(elapsedFrames);
				UpdateWeaponInputAndTriggers();

				if(GetIsActiveHero() == true)
				{
					THGame.GetGameplay().GetDrone().UpdateHPRegen(elapsedFrames);
				}
			}

			switch(mGlitchTeleportLevel)
			{
				case THGlitchTeleportLevel.WallTeleport:
					UpdateWallTeleport(elapsedFrames);
					break;
				case THGlitchTeleportLevel.AirTeleport:
					UpdateAirTeleportAndOverclock(elapsedFrames, THTraceFlags.AIR_TELEPORT_DISTANCE);
					break;
				case THGlitchTeleportLevel.Overclock:
					UpdateAirTeleportAndOverclock(elapsedFrames, THTraceFlags.OVERCLOCK_DISTANCE);
					break;
			}

			// Firing a weapon pulls the drill back, as does any weapon or tool update returning
			// true, except the drill's own.
			if(mFiredWeaponThisFrame)
			{
				RetractDrill();
			}

			base.UpdateInternal(elapsedFrames);

			foreach(THWeapon weapon in mWeapons)
			{
				if(weapon.RequiresUpdate())
				{
					if(weapon.Update(elapsedFrames, CanFire(), this, mMuzzlePos, mSmoothedMuzzlePos, mVelocity, mAimingAngle, mSmoothedAimingAngle, mAimingFlip))
					{
						RetractDrill();
					}
				}
			}

			foreach(THWeapon tool in mTools)
			{
				if(tool.RequiresUpdate())
				{
					if(tool.Update(elapsedFrames, CanUseTool(), this, mMuzzlePos, mSmoothedMuzzlePos, mVelocity, mAimingAngle, mSmoothedAimingAngle, mAimingFlip))
					{
						if(tool != mDrill)
						{
							RetractDrill();
						}
					}
				}
			}

			UpdateTendrils(elapsedFrames);
			
			// Firing is applied after the weapon updates and tendrils, so it uses this frame's
			// muzzle position, and only when neither the hero nor its input is paused.
			if(mPaused == false && mInput.GetPaused() == false)
			{
				if(mFiredWeaponThisFrame)
				{
					FireWeapon();
				}
				else if(mFiredToolThisFrame)
				{
					FireTool();
				}
			}

			UpdateForceShield(elapsedFrames);
		}

		internal void DrawNormal(SpriteBatch spriteBatch, THCamera camera, Effect effect)
		{
			if (mSwallowCreature != null)
			{
				return;
			}

			effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, effect);
			mSprite.Draw(spriteBatch);
			spriteBatch.End();
		}

		/// <summary>
		/// Draws the ghosts left by an air teleport. Each layer is drawn at a random point between
		/// the current position and mAirTeleportStart, scaled by the visual percent, so the ghosts
		/// spread toward the start early and collapse onto the hero as the effect fades. The sprite
		/// position is restored after the loop.
		/// </summary>
		internal void DrawAirTeleport(SpriteBatch spriteBatch, Effect effect)
		{
			if (mSwallowCreature != null)
			{
				return;
			}
			
			float visualPercent = GetAirTeleportVisualPercent();

			//Draws the visual "ghostly" remnants of the air teleport
			effect.CurrentTechnique = effect.Techniques["GlitchTechnique"];

			THSprite actualSprite = (THSprite)mSprite;
			THFrameData frameData = actualSprite.GetCurrentFrame();

			Vector2 traceTextureSize = new Vector2(actualSprite.GetTexture().Width, actualSprite.GetTexture().Height);
			Vector2 atlasOffset = new Vector2(frameData.mU, frameData.mV);
			// The origin is measured from the cropped frame, so the shader and the striped draw
			// line up with the packed atlas region rather than the uncropped frame.
			Vector2 origin = new Vector2(frameData.mOriginX - frameData.mCropX, frameData.mOriginY - frameData.mCropY);

			THGraphics.SetEffectParameter(effect, "StaticOffset", mStaticOffset);
			THGraphics.SetEffectParameter(effect, "AtlasOffset", atlasOffset);
			THGraphics.SetEffectParameter(effect, "Origin", origin);
			THGraphics.SetEffectParameter(effect, "TraceTextureSize", traceTextureSize);

			Vector2 actualPosition = mPosition;

			for (int i = 0; i < AirGlitchGhosts.Length; ++i)
			{
				GlitchGhost ghost = AirGlitchGhosts[i];

				THGraphics.SetEffectParameter(effect, "StaticMin_StaticMax", new Vector2(ghost.StaticMin, ghost.StaticMax));

				float magnitude = 0.0f;

				magnitude = THGame.mGame.GetDateTimeRandom().NextFloat(0, visualPercent);

				Vector2 offset = Vector2.Lerp(mPosition, mAirTeleportStart, magnitude);

				spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, effect);

				mSprite.SetPosition(offset);
				mSprite.Draw(spriteBatch);

				spriteBatch.End();
			}

			mSprite.SetPosition(actualPosition);

			// With probability half the visual percent, a block of the room's tile set texture is
			// drawn over the hero at a whole-pixel position using the frame's size and origin.
			if (THGame.mGame.GetDateTimeRandom().NextDouble() < 0.5f * visualPercent)
			{
				Texture2D stripedTexture = THGame.GetGameplay().GetCurrentRoom().GetAreaMap().GetTileSetTexture();

				THGraphics.SetEffectParameter(effect, "StaticMin_StaticMax", new Vector2(0.500f, 0.625f));

				RectangleF stripedTextureBounds = (RectangleF)frameData.GetSourceRect();
				// The source spot is snapped to an 8-pixel grid. Example: a 256-pixel-wide texture
				// with offset 0.37 gives 94.72, then 11.84 in 8-pixel units, floored to 11, back
				// to 88.
				Vector2 randomPosition = mStaticOffset * new Vector2(stripedTexture.Width, stripedTexture.Height);
				randomPosition /= 8;
				randomPosition.X = (float)Math.Floor(randomPosition.X);
				randomPosition.Y = (float)Math.Floor(randomPosition.Y);
				randomPosition *= 8;

				randomPosition -= origin;

				stripedTextureBounds.SetPosition(randomPosition);

				Vector2 snapPosition = new Vector2((int)mPosition.X, (int)mPosition.Y);

				spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, effect);
				spriteBatch.Draw(stripedTexture, snapPosition, (Rectangle)stripedTextureBounds, Color.White, 0.0f, origin, Vector2.One, mSprite.GetFlip(), 0.0f);

				spriteBatch.End();
			}
		}

		/// <summary>
		/// Draws the hero once with the overclock shader, fed by the overclock percent, the static
		/// offset, atlas placement and the cellular automata texture on a 4-pixel grid.
		/// </summary>
		internal void DrawOverclock(SpriteBatch spriteBatch, Effect effect)
		{
			if (mSwallowCreature != null)
			{
				return;
			}

			float visualPercent = GetOverclockPercent();

			effect.CurrentTechnique = effect.Techniques["OverclockTechnique"];

			THSprite actualSprite = (THSprite)mSprite;

			Texture2D sourceTexture = actualSprite.GetTexture(); 
			Vector2 traceTextureSize = new Vector2(sourceTexture.Width, sourceTexture.Height);
			THFrameData frameData = actualSprite.GetCurrentFrame();
			Vector2 atlasOffset = new Vector2(frameData.mU, frameData.mV);
			Vector2 origin = new Vector2(frameData.mOriginX - frameData.mCropX, frameData.mOriginY - frameData.mCropY);

			THGraphics.SetEffectParameter(effect, "OverclockAmount", visualPercent);
			THGraphics.SetEffectParameter(effect, "StaticOffset", mStaticOffset);
			THGraphics.SetEffectParameter(effect, "AtlasOffset", atlasOffset);
			THGraphics.SetEffectParameter(effect, "Origin", origin);
			THGraphics.SetEffectParameter(effect, "TraceTextureSize", traceTextureSize);
			THGraphics.SetEffectParameter(effect, "CellularAutomataTexture", THGame.GetGameplay().GetCellularAutomataTexture());
			THGraphics.SetEffectParameter(effect, "GridCellSize", 4.0f);

			spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, effect);
			mSprite.Draw(spriteBatch);
			spriteBatch.End();
		}

		/// <summary>
		/// Draws the wall teleport charge as three glitch layers, each sometimes pushed along
		/// mTeleportVisualDir. The push chance is the layer's OffsetChance times the visual
		/// percent, so at full charge the last layer shifts half the time.
		/// </summary>
		internal void DrawWallTeleport(SpriteBatch spriteBatch, Effect effect)
		{
			if (mSwallowCreature != null)
			{
				return;
			}

			float visualPercent = GetWallTeleportVisualPercent();

			effect.CurrentTechnique = effect.Techniques["GlitchTechnique"];

			THSprite actualSprite = (THSprite)mSprite;
			THFrameData frameData = actualSprite.GetCurrentFrame();

			Vector2 traceTextureSize = new Vector2(actualSprite.GetTexture().Width, actualSprite.GetTexture().Height);
			Vector2 atlasOffset = new Vector2(frameData.mU, frameData.mV);
			Vector2 origin = new Vector2(frameData.mOriginX - frameData.mCropX, frameData.mOriginY - frameData.mCropY);

			THGraphics.SetEffectParameter(effect, "StaticOffset", mStaticOffset);
			THGraphics.SetEffectParameter(effect, "AtlasOffset", atlasOffset);
			THGraphics.SetEffectParameter(effect, "Origin", origin);
			THGraphics.SetEffectParameter(effect, "TraceTextureSize", traceTextureSize);

			Vector2 actualPosition = mPosition;

			for(int i = 0; i < mWallGlitchGhosts.Length; ++i)
			{
				GlitchGhost ghost = mWallGlitchGhosts[i];

				THGraphics.SetEffectParameter(effect, "StaticMin_StaticMax", new Vector2(ghost.StaticMin, ghost.StaticMax));

				float magnitude = 0.0f;
				if(THGame.mGame.GetDateTimeRandom().NextDouble() < ghost.OffsetChance * visualPercent)
				{
					// Layer 0 jitters by a random -16 to 15 pixels scaled by the percent. Layer 1
					// steps in multiples of 8: percent 1.0 gives ceil(5) - 3 = 2, so 16; 0.5 gives
					// ceil(2.5) - 3 = 0; 0.3 gives -8. Layer 2 steps in multiples of 16: 1.0 gives
					// 16, 0.5 gives 0, 0.2 gives ceil(0.6) - 2 = -1, so -16.
					switch(i)
					{
					case 0:
						magnitude = THGame.mGame.GetDateTimeRandom().Next(0, 32);
						magnitude -= 16.0f;
						magnitude *= visualPercent;
						break;
					case 1:
						magnitude = visualPercent;
						magnitude *= 5;
						magnitude = (float)Math.Ceiling(magnitude);
						magnitude -= 3.0f;
						magnitude *= 8.0f;
						break;
					default:
						magnitude = visualPercent;
						magnitude *= 3;
						magnitude = (float)Math.Ceiling(magnitude);
						magnitude -= 2.0f;
						magnitude *= 16.0f;
						break;
					}
				}

				Vector2 offset = mTeleportVisualDir * magnitude;

				spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, effect);

				mSprite.SetPosition(actualPosition + offset);
				mSprite.Draw(spriteBatch);

				spriteBatch.End();
			}

			// The real position is restored, since the layers above moved the shared sprite.
			mSprite.SetPosition(actualPosition);

			// The striped overlay appears only one tenth as often as on the air path, with chance
			// 0.1 times the visual percent.
			if (THGame.mGame.GetDateTimeRandom().NextDouble() < 0.1f * visualPercent)
			{
				Texture2D stripedTexture = THGame.GetGameplay().GetCurrentRoom().GetAreaMap().GetTileSetTexture();

				THGraphics.SetEffectParameter(effect, "StaticMin_StaticMax", new Vector2(0.500f, 0.625f));

				RectangleF stripedTextureBounds = (RectangleF)frameData.GetSourceRect();
				Vector2 randomPosition = mStaticOffset * new Vector2(stripedTexture.Width, stripedTexture.Height);
				randomPosition /= 8;
				randomPosition.X = (float)Math.Floor(randomPosition.X);
				randomPosition.Y = (float)Math.Floor(randomPosition.Y);
				randomPosition *= 8;

				randomPosition -= origin;

				stripedTextureBounds.SetPosition(randomPosition);

				Vector2 snapPosition = new Vector2((int)mPosition.X, (int)mPosition.Y);

				spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, effect);
				spriteBatch.Draw(stripedTexture, snapPosition, (Rectangle)stripedTextureBounds, Color.White, 0.0f, origin, Vector2.One, mSprite.GetFlip(), 0.0f);

				spriteBatch.End();
			}
		}

		/// <summary>
		/// Draws nothing unless the hero is in the gameplay's current area and room. Layers go back
		/// to front: tendrils, tool back layers, the body (wall glitch over overclock over normal),
		/// the air-teleport ghosts on top of the body, weapon back layers, then the force shield.
		/// </summary>
		public override void Draw(SpriteBatch spriteBatch, THCamera camera, Effect effect)
		{
			if (mCurrentAreaName != THGame.GetGameplay().GetCurrentRoom().GetAreaMap().GetName() ||
				mCurrentRoomName != THGame.GetGameplay().GetCurrentRoom().GetName())
			{
				return;
			}

			if (mTendrils != null)
			{
				mTendrils.Draw(spriteBatch, camera);
			}

			THGame.mGraphics.SetEffectViewport(effect, camera);
			THGraphics.SetEffectParameter(effect, "WhiteFade", mWhiteFade);

			foreach (THWeapon tool in mTools)
			{
				if (tool.RequiresUpdate())
				{
					tool.DrawBack(spriteBatch, camera);
				}
			}

			if (DoingWallGlitchTeleportVisuals())
			{
				DrawWallTeleport(spriteBatch, effect);
			}
			else if (DoingOverclockVisuals())
			{
				DrawOverclock(spriteBatch, effect);
			}
			else
			{
				DrawNormal(spriteBatch, camera, effect);
			}

			if (DoingAirGlitchTeleportVisuals())
			{
				DrawAirTeleport(spriteBatch, effect);
			}

			foreach (THWeapon weapon in mWeapons)
			{
				if (weapon.RequiresUpdate())
				{
					weapon.DrawBack(spriteBatch, camera);
				}
			}

			// The shield is drawn additively with the plain sprite effect, so it brightens the
			// hero beneath it; the viewport must be set again for this different effect.
			if (mForceShieldState != THForceShieldState.INACTIVE)
			{
				effect = THGame.mGame.GetSpriteEffect();
				effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];
				THGame.mGraphics.SetEffectViewport(effect, camera);
				spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, effect);
				mForceShieldSprite.Draw(spriteBatch);
				spriteBatch.End();
			}
		}
	}
}
