/*
 * Drives a boss that has two forms chosen at creation: a non-combat form that idles and turns to
 * face the hero, and a combat form that starts hidden and paused. In combat it emerges, idles,
 * then attacks the room's breach attractor with cannon layers, and after three attacks emerges
 * again, plays a cutscene, fires a head laser that destroys the elevator end cap and Athetos,
 * plays a second cutscene and pushes the ending state. The internal methods Emerge1, Idle1,
 * Attack1, Return1, Emerge2 and KillingBlow each set a state and start its animation, and
 * UpdateInternal moves between states when animations finish or counters run out. OnRoomActivate
 * must run before the attack states, since they read the attractor, Athetos and end cap it finds.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    [THFactory(typeof(THElsenova))]
    class THElsenova : THCreature
    {
        /// <summary>
        /// Blend length passed when switching between body animations that should not cut hard.
        /// </summary>
        private const float ANIMATION_BLEND_FRAMES = 15f;
        private const float IDLE_1_FRAMES = 60f;

        private const float BOSS_EXPLODE_DURATION = 120f;

        private const float LASER_ATTACK_FRAMES = 240f;
        private const float MANDIBLE_ROF = 90f;
        private const float EMBLEM_ROF = 10f;


        private const float COOLDOWN_FRAMES = 180f;  // 3 seconds

        private const int TOTAL_ATTACKS = 3;

        /// <summary>
        /// Frame numbers within the killing-blow animation at which the head opens and closes, the
        /// laser starts and stops, and Athetos is destroyed.
        /// </summary>
        private const float OPEN_MOUTH_FRAME = 42f;
        private const float CLOSE_MOUTN_FRAME = 150f;
        private const float LASER_START_FRAME = 50f;
        private const float LASER_END_FRAME = 142f;
        private const float ATHETOS_EXPLODE_FRAME = 80f;
        private const float ATTACK_TIME_STRETCH = 1.5f;

        /// <summary>
        /// UpdateInternal has no case for OFFSCREEN, so leaving it depends on callers of the
        /// internal state methods.
        /// </summary>
        private THElsenovaState mState = THElsenovaState.OFFSCREEN;

        public float mElapsedFrames = 0f;
        /// <summary>
        /// Reused as a countdown by IDLE_1 and by the wait before the killing blow.
        /// </summary>
        private float mStateTicks = 0f;

        /// <summary>
        /// Incremented in Attack1 and compared with TOTAL_ATTACKS when a return animation finishes.
        /// </summary>
        private int mNumAttacks = 0;

        private THSoundEffect mCannonSound;
        private THCreatureFatBeam mHeadWeapon;
        /// <summary>
        /// The attractor and its bounds come from OnRoomActivate; the bounds are taken once there
        /// and not refreshed.
        /// </summary>
        private THBreachAttractor mBreachAttractor;
        private RectangleF mBreachAttractorBounds;

        /// <summary>
        /// Found among the room's creatures in OnRoomActivate; if the room holds several of a type,
        /// the last one in the list is kept.
        /// </summary>
        private THAthetos mAthetos;
        private THGenericProp mElevatorEndCap;

        /// <summary>
        /// Filled in the constructor with every proxy layer named "Cannon".
        /// </summary>
        private List<THMSHierarchyLayer> mCannons = new List<THMSHierarchyLayer>();

        private THMultiSprite mMultiSprite;
        private THMSHierarchyLayer mHeadLayer;

        /// <summary>
        /// Holds the first cutscene while it plays, then is reused for the second one.
        /// </summary>
        THCutsceneState mCutscene;

        bool mIsNonCombat = false;

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("Elsenova", Create);
        }

        /// <summary>
        /// A map object with a "NonCombat" property yields the non-combat form only once the save
        /// has acquired "RedCoat", and null before that; without the property the combat form is
        /// always created.
        /// </summary>
        public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            if (mapObject.GetProperty("NonCombat") != null)
            {
                THSaveData save = THGame.mGame.GetCurrentSave();

                // Don't create a NonCombat Elsenova if user hasn't finished game
                if (save.IsAcquired("RedCoat"))
                {
                    return new THElsenova(content, creatureData, position, true);
                }
            }
            else
            {
                return new THElsenova(content, creatureData, position, false);
            }

            return null;
        }

        /// <summary>
        /// The combat form starts invisible, paused and facing Left until Emerge1 or Emerge2 makes
        /// it visible and unpaused.
        /// </summary>
        public THElsenova(ContentManager content, THCreatureData creatureData, Vector2 position, bool isNonCombat)
            : base(content, creatureData, position)
        {
            mIsNonCombat = isNonCombat;

            // The creature's sprite must be a THMultiSprite; the cast throws otherwise.
            mMultiSprite = (THMultiSprite)mSprite;
            mMultiSprite.SetPosition(position);
            mMultiSprite.EnableScaleRandomization(false);

            if (isNonCombat)
            {
                // Setup for NonCombat state
                mMultiSprite.SetVisible(true);
                mMultiSprite.SetTimeStretch(2f);

                mMultiSprite.PlayAnimation("NonCombatIdle", true, 0f);

                // Faces whichever side the hero is on; the unflipped sprite faces Left.
                if (THGame.GetGameplay().GetHero().GetPosition().X < mPosition.X)
                {
                    mFacing = THFacingDirs.Left;
                    mMultiSprite.SetFlip(SpriteEffects.None);
                }
                else
                {
                    mFacing = THFacingDirs.Right;
                    mMultiSprite.SetFlip(SpriteEffects.FlipHorizontally);
                }
            }
            else
            {
                mMultiSprite.SetVisible(false);
                mMultiSprite.PlayAnimation("ElsenovaEmerge1", true, 0f);
                SetPaused(true);

                mFacing = THFacingDirs.Left;
            }

            // The head and cannon layers are switched to manual sprite control and given their own
            // animations, which UpdateCannons and the killing blow drive separately from the body.
            mHeadLayer = mMultiSprite.GetProxyLayer("HeadIdle");
            mHeadLayer.SetManualSpriteControl(true);
            mHeadLayer.mSprite.PlayAnimation("HeadIdle", true);

            mMultiSprite.GetProxiesByName("Cannon", mCannons);

            foreach (THMSHierarchyLayer layer in mCannons)
            {
                layer.SetManualSpriteControl(true);
                layer.mSprite.PlayAnimation("Cannon", true);
                layer.mSprite.SetTimeStretch(2f / 3f);
            }

            // The head weapon is updated every frame in UpdateInternal but only fed a true laser
            // flag during the killing blow.
            mHeadWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("ElsenovaFatBeam") as THCreatureFatBeam;
            mCannonSound = GetAdditionalSound("CannonFire");
        }

        /// <summary>
        /// Re-faces the hero on every room entry, since the hero may come in from either side.
        /// </summary>
        public override void OnRoomEnter(THRoom room)
        {
            if (mIsNonCombat)
            {
                if (THGame.GetGameplay().GetHero().GetPosition().X < mPosition.X)
                {
                    mFacing = THFacingDirs.Left;
                    mMultiSprite.SetFlip(SpriteEffects.None);
                }
                else
                {
                    mFacing = THFacingDirs.Right;
                    mMultiSprite.SetFlip(SpriteEffects.FlipHorizontally);
                }
            }

            base.OnRoomEnter(room);
        }


        /// <summary>
        /// Only the combat form registers with the room and looks up its targets.
        /// </summary>
        public override void OnRoomActivate()
        {
            base.OnRoomActivate();

            if (mIsNonCombat)
            {
                return;
            }

            THGame.GetGameplay().GetCurrentRoom().SetElsenova(this);

            List<THGameObject> creatures = THGame.GetGameplay().GetCurrentRoom().GetCreatures();

            foreach (THGameObject go in creatures)
            {
                if (go is THBreachAttractor)
                {
                    mBreachAttractor = (THBreachAttractor)go;
                    mBreachAttractorBounds = mBreachAttractor.GetSprite().
                        GetWorldCollisionBounds().CreateBoundingRect();
                }
                else if (go is THAthetos)
                {
                    mAthetos = (THAthetos)go;
                }
                else if (go is THGenericProp)
                {
                    mElevatorEndCap = (THGenericProp)go;
                }
            }
        }

        public THElsenovaState GetState()
        {
            return mState;
        }

        /// <summary>
        /// Shows and unpauses the creature and plays the emerge animation once; UpdateInternal
        /// moves on to Idle1 when it finishes.
        /// </summary>
        internal void Emerge1()
        {
            mMultiSprite.SetVisible(true);
            SetPaused(false);

            mState = THElsenovaState.EMERGE_1;

            mMultiSprite.SetTimeStretch(1f);
            mMultiSprite.PlayAnimation("ElsenovaEmerge1", true, 0f);
            mMultiSprite.SetLooping(false);
        }

        /// <summary>
        /// Loops the idle animation for IDLE_1_FRAMES (60) before Attack1 starts automatically.
        /// </summary>
        internal void Idle1()
        {
            mState = THElsenovaState.IDLE_1;

            mMultiSprite.PlayAnimation("ElsenovaIdle", true, ANIMATION_BLEND_FRAMES);
            mMultiSprite.SetLooping(true);

            mStateTicks = IDLE_1_FRAMES;
        }

        /// <summary>
        /// Each call counts as one of the TOTAL_ATTACKS attacks.
        /// </summary>
        internal void Attack1()
        {
            mState = THElsenovaState.ATTACK_1;

            mMultiSprite.SetTimeStretch(ATTACK_TIME_STRETCH);
            mMultiSprite.PlayAnimation("ElsenovaAttack1", true, ANIMATION_BLEND_FRAMES);
            mMultiSprite.SetLooping(false);

            this.mNumAttacks++;
        }

        internal void Return1()
        {
            mState = THElsenovaState.RETURN_1;

            mMultiSprite.SetTimeStretch(ATTACK_TIME_STRETCH);
            mMultiSprite.PlayAnimation("ElsenovaReturn1", true, 0f);
            mMultiSprite.SetLooping(false);
        }

        /// <summary>
        /// Plays the same emerge animation as Emerge1 but enters EMERGE_2, which leads toward the
        /// killing blow instead of another attack.
        /// </summary>
        internal void Emerge2()
        {
            mMultiSprite.SetVisible(true);
            SetPaused(false);

            mState = THElsenovaState.EMERGE_2;

            mMultiSprite.SetTimeStretch(1f);
            mMultiSprite.PlayAnimation("ElsenovaEmerge1", true, 0f);
            mMultiSprite.SetLooping(false);
        }

        /// <summary>
        /// Pauses the hero's input and plays the killing blow at a time stretch of 2.
        /// </summary>
        internal void KillingBlow()
        {
            mState = THElsenovaState.KILLING_BLOW;

            THGame.GetGameplay().GetTrace().SetInputPaused(true);
            mMultiSprite.SetTimeStretch(2f);
            mMultiSprite.PlayAnimation("ElsenovaKillingBlow", true, ANIMATION_BLEND_FRAMES);
            mMultiSprite.SetLooping(false);
        }

        /// <summary>
        /// A cannon fires only when its previous animation has finished and its Y lies within 96
        /// pixels above or below the attractor's vertical span. Example: attractor Top 200, Bottom
        /// 300 fires cannons with 104 &lt; Y &lt; 396.
        /// </summary>
        private void UpdateCannons()
        {
            foreach (THMSHierarchyLayer layer in mCannons)
            {
                if (layer.mSprite.IsFinished())
                {
                    Vector2 layerPos = layer.mSprite.GetPosition();

                    if (layerPos.Y > mBreachAttractorBounds.Top - 96f &&
                        layerPos.Y < mBreachAttractorBounds.Bottom + 96f)
                    {
                        mCannonSound.Play();
                        layer.mSprite.PlayAnimation("CannonFire", true);
                        layer.mSprite.RestartAnimation();

                        // Shrinks the attractor bounds by 64 on the left and right and by 16 on
                        // top and bottom; bounds 0..400 by 0..200 give an explosion X in 64..335
                        // and Y in 16..183, since Next excludes its upper bound.
                        Rectangle inflBreachBounds = (Rectangle)mBreachAttractorBounds;
                        inflBreachBounds.Inflate(-64, -16);
                        float x = (float)THGame.mGame.GetDateTimeRandom().Next(inflBreachBounds.Left, inflBreachBounds.Right);
                        float y = (float)THGame.mGame.GetDateTimeRandom().Next(inflBreachBounds.Top, inflBreachBounds.Bottom);

                        Vector2 fxPos = new Vector2(x, y);

                        THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion(
                            mCreatureData.mDeathExplosion, fxPos, null, null, THAllegiance.NONE);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the state machine only while alive and not dying; the head weapon is still updated
        /// after the switch on every such frame.
        /// </summary>
        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mIsDying)
            {
                // Set only inside the killing blow's laser window and passed to the head weapon
                // below.
                bool updateLaserFrame = false;

                switch (mState)
                {
                    case THElsenovaState.EMERGE_1:
                        if (mMultiSprite.IsFinished())
                        {
                            Idle1();
                        }
                        break;
                    case THElsenovaState.IDLE_1:
                        mStateTicks -= elapsedFrames;
                        if (mStateTicks <= 0)
                        {
                            Attack1();
                        }
                        break;
                    case THElsenovaState.ATTACK_1:
                        UpdateCannons();

                        // When the attack ends the boss goes OFFSCREEN; a live attractor gets a
                        // power cell, while a dying or dead one triggers Return1 instead.
                        if (mMultiSprite.IsFinished())
                        {
                            mState = THElsenovaState.OFFSCREEN;

                            if (!mBreachAttractor.IsDyingOrDead())
                            {
                                mBreachAttractor.SpawnPowerCell();
                            }
                            else
                            {
                                Return1();
                            }
                        }
                        break;
                    case THElsenovaState.RETURN_1:
                        // Tests like this fire once when the animation passes the given frame,
                        // current at or beyond it and previous before it, even if one update skips
                        // several frames.
                        const float HIT_FRAME = 102f;
                        if (this.mMultiSprite.GetCurrentFrame() >= HIT_FRAME &&
                            this.mMultiSprite.GetPreviousFrame() < HIT_FRAME &&
                            mBreachAttractor.IsAlive() && !mBreachAttractor.IsDying())
                        {
                            mBreachAttractor.OnElsenovaHit();
                        }

                        UpdateCannons();

                        if (mMultiSprite.IsFinished())
                        {
                            // Example: after the third Attack1, mNumAttacks is 3, so the return
                            // ends in Emerge2 rather than OFFSCREEN.
                            if (mNumAttacks < TOTAL_ATTACKS)
                            {
                                // Resets the camera scale to 1, passing IDLE_1_FRAMES as the
                                // second argument.
                                THGame.GetGameplay().mCamera.SetScreenScale(1f, IDLE_1_FRAMES);
                                mState = THElsenovaState.OFFSCREEN;
                            }
                            else
                            {
                                Emerge2();
                            }
                        }
                        break;
                    case THElsenovaState.EMERGE_2:
                        if (mMultiSprite.IsFinished())
                        {
                            mMultiSprite.PlayAnimation("ElsenovaIdle", true, ANIMATION_BLEND_FRAMES);
                            mMultiSprite.SetLooping(true);

                            // The hero's input stays paused from here through the ending.
                            THGame.GetGameplay().GetTrace().SetInputPaused(true);

                            mState = THElsenovaState.WAIT_FOR_BREACH_ATTRACTOR_TO_EXPLODE;

                            mStateTicks = BOSS_EXPLODE_DURATION;
                        }
                        break;
                    // After 120 frames the first tick creates and pushes the cutscene; later ticks
                    // only check whether it has finished, then clear it and start the killing
                    // blow.
                    case THElsenovaState.WAIT_FOR_BREACH_ATTRACTOR_TO_EXPLODE:
                        mStateTicks -= elapsedFrames;
                        if (mStateTicks <= 0)
                        {
                            if (mCutscene == null)
                            {
                                mCutscene = THGame.mGame.GetCutsceneFactory().
                                    CreateCutscene("DIALOGUE_ElsenovaKillsAthetos",
                                    THGame.GetGameplay().GetContent(), null);
                                THGame.mGame.AddUIState(mCutscene);
                            }
                            else if (mCutscene.IsFinished())
                            {
                                mCutscene = null;

                                KillingBlow();
                            }
                        }
                        break;
                    case THElsenovaState.KILLING_BLOW:
                        // Opens the head when the body reaches frame 42 and plays the same head
                        // animation reversed at frame 150 to close it.
                        if (mMultiSprite.GetCurrentFrame() >= OPEN_MOUTH_FRAME &&
                            mMultiSprite.GetPreviousFrame() < OPEN_MOUTH_FRAME)
                        {
                            mHeadLayer.mSprite.PlayAnimation("HeadFire", true);
                        }
                        else if (mMultiSprite.GetCurrentFrame() >= CLOSE_MOUTN_FRAME &&
                            mMultiSprite.GetPreviousFrame() < CLOSE_MOUTN_FRAME)
                        {
                            mHeadLayer.mSprite.SetReverse(true);
                            mHeadLayer.mSprite.PlayAnimation("HeadFire", true);
                        }

                        // From frame 50 up to but not including frame 142 the laser flag is set
                        // each frame.
                        if (mMultiSprite.GetCurrentFrame() >= LASER_START_FRAME &&
                            mMultiSprite.GetCurrentFrame() < LASER_END_FRAME)
                        {
                            updateLaserFrame = true;
                            mHeadLayer.mSprite.PlayAnimation("HeadFire", true);
                        }

                        // The elevator end cap and, at frame 80, Athetos begin dying once each as
                        // those frames are crossed.
                        if (mMultiSprite.GetCurrentFrame() >= LASER_START_FRAME &&
                            mMultiSprite.GetPreviousFrame() < LASER_START_FRAME)
                        {
                            mElevatorEndCap.BeginDeath();
                        }

                        if (mMultiSprite.GetCurrentFrame() >= ATHETOS_EXPLODE_FRAME &&
                            mMultiSprite.GetPreviousFrame() < ATHETOS_EXPLODE_FRAME)
                        {
                            // The save's mJustinBailey flag chooses which damageable animation
                            // Athetos shows before dying.
                            if (THGame.mGame.GetCurrentSave().mJustinBailey)
                            {
                                mAthetos.GetSprite().PlayAnimation("AthetosDamageableLeotard", true);
                            }
                            else
                            {
                                mAthetos.GetSprite().PlayAnimation("AthetosDamageable", true);
                            }
                            mAthetos.BeginDeath();
                        }

                        // When the killing blow ends the boss idles and the second cutscene
                        // starts; KILL_TRACE waits for it.
                        if (mMultiSprite.IsFinished())
                        {
                            mMultiSprite.PlayAnimation("ElsenovaIdle", true, ANIMATION_BLEND_FRAMES);
                            mMultiSprite.SetLooping(true);

                            mCutscene = THGame.mGame.GetCutsceneFactory().
                                CreateCutscene("DIALOGUE_ElsenovaKillsTrace", THGame.GetGameplay().GetContent(), null);
                            THGame.mGame.AddUIState(mCutscene);

                            mState = THElsenovaState.KILL_TRACE;
                        }
                        break;
                    case THElsenovaState.KILL_TRACE:
                        // Once the cutscene finishes the ending state is pushed; ENDING does
                        // nothing further per frame.
                        if (mCutscene.IsFinished())
                        {
                            THGame.GetGameplay().GetTrace().SetInputPaused(true);

                            mState = THElsenovaState.ENDING;

                            THGameState ending = new THEndingState();
                            THGame.mGame.AddUIState(ending);
                        }
                        break;
                    case THElsenovaState.ENDING:
                        break;
                }

                // The beam originates at the head layer's attachment point 0 and is aimed at -Pi.
                Vector2 attach = mHeadLayer.mSprite.GetAttachmentPoint(0);
                mHeadWeapon.Update(elapsedFrames, updateLaserFrame, this, attach, attach, Vector2.Zero,
                    -MathHelper.Pi, -MathHelper.Pi, SpriteEffects.None);
            }

            base.UpdateInternal(elapsedFrames);
        }

        /// <summary>
        /// Only draws while alive and visible, so the hidden combat form at start draws nothing.
        /// </summary>
        private void DrawInternal(SpriteBatch spriteBatch, THCamera camera, Effect effect)
        {
            if (mIsAlive && mMultiSprite.GetVisible())
            {
                float beat = THGame.mGame.mAudio.GetNonSyncedBeatCount();

                // Converts the 0-255 pulse colour to the 0-1 range the shader parameter uses.
                Vector4 normPulseColor = mCreatureData.mPulseColor / 255f;

                float damageBlend = 0f;

                if (mDamageFlashFrames > 0)
                {
                    effect.CurrentTechnique = effect.Techniques["DamageTechnique"];
                }
                else
                {
                    effect.CurrentTechnique = effect.Techniques["ScaleTechnique"];
                }

                // Example: 20 damage-flash frames give a glitch blend of 0.75, 10 give 0.375 and 0
                // gives none.
                float glitchBlend = mDamageFlashFrames * 0.75f / 20f;

                THGraphics.SetEffectParameter(effect, "Static_Heat_Glitch_W",
                    new Vector4(glitchBlend, damageBlend, 0f, 0f));

                THGraphics.SetEffectParameter(effect, "PulseColor", normPulseColor);

                mMultiSprite.Draw(spriteBatch);

                // draw fat beam
                mHeadWeapon.DrawFront(spriteBatch, camera);
            }
        }

        /// <summary>
        /// Only the non-combat form draws in the normal pass.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, THCamera camera, Effect effect)
        {
            if (mIsNonCombat)
            {
                DrawInternal(spriteBatch, camera, effect);
            }
        }

        /// <summary>
        /// The combat form draws here only during the killing blow and in DrawInFrontOfForeground
        /// at all other times, so it is drawn in exactly one of the two passes.
        /// </summary>
        public override void DrawFront(SpriteBatch spriteBatch, THCamera camera, Effect effect)
        {
            if (!mIsNonCombat && mState == THElsenovaState.KILLING_BLOW)
            {
                DrawInternal(spriteBatch, camera, effect);
            }
        }

        internal void DrawInFrontOfForeground(SpriteBatch spriteBatch, THCamera camera, Effect effect)
        {
            if (!mIsNonCombat && mState != THElsenovaState.KILLING_BLOW)
            {
                DrawInternal(spriteBatch, camera, effect);
            }
        }
    }
}
