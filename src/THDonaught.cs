/*
 * A Donaught plays a construction animation, then hovers toward a point chosen near its target. It
 * attacks with the single weapon kind its factory assigned: a pulsed laser, bullets or grenades.
 * SetFactory must run first, because it chooses the weapon and supplies the attractor whose
 * pattern index Reposition uses to pick an offset around the target. While more than one grid cell
 * from that point, the Donaught counts as repositioning and holds fire. Arriving calls BeginFire
 * to arm the weapon. Facing follows the target's side through turn animations, and death is
 * reported to the owning factory.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;

#endregion
namespace WelveRex
{
    [THFactory(typeof(THDonaught))]
    class THDonaught : THCreature
    {
        // Constants

        private enum THDonaughtState
        {
            /// <summary>
            /// CONSTRUCT lasts until the construction animation finishes; ATTRACT covers movement
            /// and attacks from then on.
            /// </summary>
            CONSTRUCT,
            ATTRACT
        }

        private enum THDonaughtAttackType
        {
            LASER,
            BULLET,
            GRENADE
        }

        private const float WAVE_PER_BEAT = 0.25f;
        private const float RADIUS = 16;
        /// <summary>
        /// Clamp region for Reposition's goal, given in 16-pixel units: left 1872, top 864, width
        /// 368 and height 160 pixels.
        /// </summary>
        private static Rectangle MOVEMENT_BOUNDS = new Rectangle(117 * 16, 54 * 16, 23 * 16, 10 * 16);

        // Weapon Constants

        private const float MOVEMENT_SPEED_BOOST = 1.0f;

        /// <summary>
        /// The goal point is lifted this many pixels above the target before the pattern offset is
        /// added.
        /// </summary>
        private const float Y_DISTANCE = 20;

        private const float TARGET_GRID_Y = 6 * THGameBoard.GRID_SIZE;
        private const float TARGET_GRID_X = 6 * THGameBoard.GRID_SIZE;

        private const float MAX_SPEED = 3.0f;
        private const float ACCELERATION = 0.2f;
        /// <summary>
        /// Within one grid cell of the goal, the Donaught counts as arrived and may fire.
        /// </summary>
        private const float TARGET_RANGE = THGameBoard.GRID_SIZE;
        /// <summary>
        /// Fraction of velocity removed on each update while within range.
        /// </summary>
        private const float DRAG = 0.1f;

        /// <summary>
        /// Update counts between shots are two thirds of the target framerate for bullets and five
        /// sixths for grenades. The laser stays on for a third of it, then cools down for a full
        /// framerate's worth of frames.
        /// </summary>
        private const float BULLET_ROF = 2 * THGame.mTargetFramerate / 3;
        private const float GRENADE_ROF = 5 * THGame.mTargetFramerate / 6;
        private const float LASER_ROF = 1 * THGame.mTargetFramerate / 3;
        private const float LASER_COOLDOWN = 1 * THGame.mTargetFramerate;

        // Members

        private THCreatureLaser mLaser;
        private THWeapon mGun;

        private THDonaughtState mState;

        /// <summary>
        /// Counts down by one per update, not by elapsed frames.
        /// </summary>
        private float mROFTicks; // Fire rate
        private float mLaserCoolDown; // Recharge for the laser.
        private float mTotalElapsedFrames;

        /// <summary>
        /// Set while a turn animation plays; it blocks new turns, and the sprite flip is applied
        /// when the turn ends.
        /// </summary>
        private bool mTurning;

        private THDonaughtFactory mFactory;
        private THBreachAttractor mBreachAttractor;
        private THDonaughtAttackType mAttackType;

        // Positioning
        private Vector2[] TARGET_POSITIONS = new Vector2[] { 
            new Vector2(-1, -1), new Vector2(1, -1),
            new Vector2(1, 0), new Vector2(0, -1),

            new Vector2(1, -1), new Vector2(-1, 0),
            new Vector2(-1, -1), new Vector2(0, -1),

            new Vector2(1, 0), new Vector2(-1, 0)
        };

        /// <summary>
        /// Set only by Reposition; until then it holds the default (0, 0).
        /// </summary>
        private Vector2 mTargetPosition;
        /// <summary>
        /// True while at least one grid cell from the goal; its change from true to false is the
        /// arrival that arms the weapon.
        /// </summary>
        private bool mRepositioning;

        // Factory Methods

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("Donaught", new THCreatureCreationDelegate(Create));
        }

        public static THCreature Create(ContentManager content, THMapObject mapObject /* optional */, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            return new THDonaught(content, creatureData, position);
        }

        // Core

        public THDonaught(ContentManager content, THCreatureData creatureData, Vector2 position)
            : base(content, creatureData, position)
        {
            mSprite.PlayAnimation("DonaughtConstruction1", true);

            mPosition = position;
            mSprite.SetPosition(position);

            mState = THDonaughtState.CONSTRUCT;

            // Starts facing right, matching the unflipped sprite, since Right maps to
            // SpriteEffects.None when a turn ends.
            mFacing = THFacingDirs.Right;
        }

        public override void Glitch(THGlitchType glitchType)
        {
            base.Glitch(glitchType);
        }

        public override void Shutdown()
        {
            if (mLaser != null)
            {
                mLaser.Shutdown();
            }

            base.Shutdown();
        }

        private void BeginFire()
        {
            // For the laser, plays its sound and grants LASER_ROF updates of beam with no
            // cooldown. Bullets and grenades get a zero counter, so their first shot goes off on
            // the next firing update.
            switch (mAttackType)
            {
                case THDonaughtAttackType.LASER:
                    if (mLaser != null)
                    {
                        mLaser.GetFireSoundEffect().Play();
                        mROFTicks = LASER_ROF;
                        mLaserCoolDown = 0;
                    }
                    break;
                case THDonaughtAttackType.BULLET:
                    mROFTicks = 0;
                    break;
                case THDonaughtAttackType.GRENADE:
                    mROFTicks = 0;
                    break;
            }
        }

        public override float GetSpeedFactor()
        {
            // Laser 1.0, bullets 1.125, grenades 1.25; any other value falls back to 1.0.
            switch (mAttackType)
            {
                case THDonaughtAttackType.LASER:
                    return 1.0f;
                case THDonaughtAttackType.BULLET:
                    return 1.125f;
                case THDonaughtAttackType.GRENADE:
                    return 1.25f;
                default:
                    return 1.0f;
            }
        }

        internal void SetFactory(THDonaughtFactory fact, THBreachAttractor breachAttractor, int attackPhase)
        {
            mFactory = fact;
            mBreachAttractor = breachAttractor;

            // Phase 0 gives the laser and 1 gives bullets; any other value, negatives included,
            // gives grenades.
            switch (attackPhase)
            {
                case 0:
                    mAttackType = THDonaughtAttackType.LASER;
                    break;
                case 1:
                    mAttackType = THDonaughtAttackType.BULLET;
                    break;
                default:
                    mAttackType = THDonaughtAttackType.GRENADE;
                    break;
            }

            switch (mAttackType)
            {
                case THDonaughtAttackType.LASER:
                    mGun = THGame.GetGameplay().GetWeaponFactory().CreateWeapon(THGame.GetGameplay().GetContent(), "DonaughtLaser");
                    // mLaser is set only for the laser type, so the laser's update, drawing and
                    // shutdown are skipped for the others, while mGun holds every type. The beam
                    // uses alpha rendering, with the same color for the beam and its impact.
                    mLaser = mGun as THCreatureLaser;
                    THLaser laser = mLaser.mLaser;
                    laser.SetRenderType(THRenderType.Alpha);
                    laser.SetColor(new Color(255, 7, 160));
                    laser.SetImpactColor(new Color(255, 7, 160));
                    break;
                case THDonaughtAttackType.BULLET:
                    mGun = THGame.GetGameplay().GetWeaponFactory().CreateWeapon(THGame.GetGameplay().GetContent(), "DonaughtBullet");
                    break;
                case THDonaughtAttackType.GRENADE:
                    mGun = THGame.GetGameplay().GetWeaponFactory().CreateWeapon(THGame.GetGameplay().GetContent(), "DonaughtGrenade");
                    break;
            }
        }

        internal void Reposition()
        {
            // Needs the attractor from SetFactory. Its pattern index picks one of the ten offsets,
            // wrapped with modulo.
            int idx = mBreachAttractor.NextDonaughtPattern();

            // Look at the target guy and move towards him
            THCharacter target = GetTargetOpponent();
            Vector2 targetPosition = target.GetPosition();

            mTargetPosition = targetPosition;
            Vector2 targetDir = TARGET_POSITIONS[idx % TARGET_POSITIONS.Length];

            mTargetPosition.Y -= Y_DISTANCE;

            // With offset (-1, 0), the goal lands six grid cells left of the target and 20 pixels
            // above it. Both axes are then clamped into MOVEMENT_BOUNDS.
            mTargetPosition.X += targetDir.X * TARGET_GRID_X;
            mTargetPosition.Y += targetDir.Y * TARGET_GRID_Y;

            mTargetPosition.X = MathHelper.Clamp(mTargetPosition.X, MOVEMENT_BOUNDS.Left, MOVEMENT_BOUNDS.Right);
            mTargetPosition.Y = MathHelper.Clamp(mTargetPosition.Y, MOVEMENT_BOUNDS.Top, MOVEMENT_BOUNDS.Bottom);
        }

        public override void BeginDeath()
        {
            base.BeginDeath();
            // Base death runs first, then the owning factory, when set, is notified with this
            // instance.
            if (mFactory != null)
            {
                mFactory.OnDonaughtDeath(this);
            }
        }

	protected override void UpdateInternal(float elapsedFrames)
        {
            // Kept for the base update; with a boost of 1.0 both values are equal.
            float realElapsedFrames = elapsedFrames;

            if (mIsAlive && !mPaused)
            {
                elapsedFrames *= MOVEMENT_SPEED_BOOST;

                mTotalElapsedFrames += elapsedFrames;

                THCharacter target = GetTargetOpponent();
                Vector2 targetPosition = target.GetPosition();

                // The goal is read once per update; it changes only through Reposition.
                Vector2 destination = mTargetPosition;

                // Construction Sequence
                if(mState == THDonaughtState.CONSTRUCT)
                {
                    // Once construction ends, the open animation plays and idle is queued after
                    // it.
                    if(mSprite.IsFinished())
                    {
                        mState = THDonaughtState.ATTRACT;

                        mSprite.PlayAnimation("DonaughtOpen", true);
                        mSprite.QueueAnimation("DonaughtIdle", 0);
                    }
                }
                // Movement
                else if(mState == THDonaughtState.ATTRACT)
                {
                    THSprite sprite = mSprite as THSprite;
                    float idx = mCreatureIndex;
                    Vector2 wave = THGameObject.ComputeWaveMotion(mTotalElapsedFrames, idx, WAVE_PER_BEAT, WAVE_PER_BEAT, RADIUS, RADIUS);

                    if(mTurning)
                    {
                        // Facing was switched when the turn began; the sprite flip catches up only
                        // when the turn animation finishes.
                        if(sprite.IsFinished())
                        {
                            if(mFacing == THFacingDirs.Right)
                            {
                                sprite.SetFlip(SpriteEffects.None);
                            }
                            else
                            {
                                sprite.SetFlip(SpriteEffects.FlipHorizontally);
                            }

                            sprite.PlayAnimation("DonaughtIdle", true);
                            mTurning = false;
                        }
                    }

                    Vector2 diff = destination - mPosition;

                    // Saved to detect the update on which repositioning ends.
                    bool prevRepos = mRepositioning;

                    if (diff != Vector2.Zero)
                    {
                        Vector2 direction = diff;
                        direction.Normalize();

                        float maxSpeed;
                        if (mVelocity != Vector2.Zero)
                        {
                            maxSpeed = MathHelper.Max(MAX_SPEED, mVelocity.Length());
                        }
                        else
                        {
                            maxSpeed = MAX_SPEED;
                        }

                        Vector2 acceleration = direction * ACCELERATION * elapsedFrames;

                        // Outside range, the Donaught accelerates toward the goal. Inside range,
                        // 10% drag applies on each update, so a speed of 3.0 decays to 2.7 and
                        // then 2.43.
                        if (diff.Length() >= TARGET_RANGE)
                        {
                            mRepositioning = true;
                            mVelocity += acceleration;
                        }
                        else if (diff.Length() < TARGET_RANGE)
                        {
                            mVelocity *= (1.0f - DRAG);
                            mRepositioning = false;
                        }

                        float speed = MathHelper.Min(maxSpeed, mVelocity.Length());

                        if (speed != 0)
                        {
                            Vector2 normVelocity = Vector2.Normalize(mVelocity);
                            mVelocity = normVelocity * speed;
                        }
                    }
                    else
                    {
                        mVelocity = Vector2.Zero;
                        mRepositioning = false;
                    }

                    // The integrated position is passed to the tile collision, whose result then
                    // replaces it.
                    mPosition += mVelocity * elapsedFrames;

                    // bounce off wall if about to collide
                    bool collided = false;
                    THCollisionResults colResults;
                    THCollidable collider = mSprite.GetLocalCollisionBounds();
                    RectangleF boundingBox = collider.CreateBoundingRect();

                    collided = THRectanglePhysics.ComputeCollision(THGame.GetGameplay().GetCurrentTileMap(), mPosition, boundingBox, mVelocity, elapsedFrames, false, out colResults);

                    if (collided)
                    {
                        // Puts the full speed onto the other axis, keeping that axis's sign; a
                        // zero component there stops the Donaught.
                        if ((colResults.mCollisionDirs & (THCollisionDirs.Left | THCollisionDirs.Right)) != 0)
                        {
                            float speed = mVelocity.Length();
                            mVelocity.X = 0;
                            mVelocity.Y = Math.Sign(mVelocity.Y) * speed;
                        }
                        else if ((colResults.mCollisionDirs & (THCollisionDirs.Bottom | THCollisionDirs.Top)) != 0)
                        {
                            float speed = mVelocity.Length();
                            mVelocity.Y = 0;
                            mVelocity.X = Math.Sign(mVelocity.X) * speed;
                        }
                    }

                    mPosition = colResults.mNewPosition;

                    // The arrival edge arms the weapon exactly once per arrival.
                    if (prevRepos && !mRepositioning)
                    {
                        BeginFire();
                    }

                    // No attack of any kind while moving to a new goal.
                    bool readyToFire = !mRepositioning;

                    // Weapon
                    Vector2 laserPos = mSprite.GetAttachmentOffset(0);

                    // The aim is purely horizontal, toward the facing side.
                    Vector2 laserDir;
                    if (mFacing == THFacingDirs.Left)
                    {
                        laserDir = new Vector2(-1, 0);
                    }
                    else
                    {
                        laserDir = new Vector2(1, 0);
                    }
                    float angle = THUtil.GetAngleFromVector(laserDir);
                    laserPos += mPosition;

                    bool firing = readyToFire;

                    if (readyToFire)
                    {
                        switch (mAttackType)
                        {
                            case THDonaughtAttackType.LASER:
                                {
                                    // While cooling down, the beam is off and the cooldown counts
                                    // elapsed frames, with BeginFire rearming at zero. Otherwise
                                    // the beam is on while the rate counter is positive, one count
                                    // per update, and reaching zero starts a LASER_COOLDOWN wait.
                                    if (mLaserCoolDown > 0)
                                    {
                                        firing = false;
                                        mLaserCoolDown -= elapsedFrames;

                                        if (mLaserCoolDown <= 0)
                                        {
                                            BeginFire();
                                        }
                                    }
                                    else if (mROFTicks > 0)
                                    {
                                        firing = true;

                                        mROFTicks -= 1;
                                        if (mROFTicks <= 0)
                                        {
                                            mROFTicks = 0;
                                            mLaserCoolDown = LASER_COOLDOWN;
                                        }
                                    }
                                    break;
                                }
                            case THDonaughtAttackType.BULLET:
                                {
                                    // The first update after arming takes the counter from 0 to
                                    // -1, so the first shot is immediate. After that, one shot
                                    // fires every BULLET_ROF updates, and grenades follow the same
                                    // scheme with GRENADE_ROF.
                                    mROFTicks -= 1;
                                    if (mROFTicks <= 0)
                                    {
                                        mGun.Fire(this, angle);
                                        mROFTicks = BULLET_ROF;
                                    }
                                    break;
                                }
                            case THDonaughtAttackType.GRENADE:
                                {
                                    mROFTicks -= 1;
                                    if (mROFTicks <= 0)
                                    {
                                        mGun.Fire(this, angle);
                                        mROFTicks = GRENADE_ROF;
                                    }
                                    break;
                                }
                        }
                    }

                    // Setup Animation
                    if (targetPosition.X < mPosition.X)
                    {
                        // A turn starts only when not already turning, not firing the laser, and
                        // on frame 0 of the current animation.
                        if (!(mFacing == THFacingDirs.Left) && !mTurning
                            && (mAttackType != THDonaughtAttackType.LASER || !firing)
                            && sprite.GetFrameIndex() == 0)
                        {
                            sprite.PlayAnimation("DonaughtTurnLeft", true);
                            mTurning = true;

                            mFacing = THFacingDirs.Left;
                        }
                    }
                    else
                    {
                        if (!(mFacing == THFacingDirs.Right) && !mTurning
                            && (mAttackType != THDonaughtAttackType.LASER || !firing))
                        {
                            if (sprite.GetFrameIndex() == 0)
                            {
                                sprite.PlayAnimation("DonaughtTurnRight", true);
                                mTurning = true;

                                mFacing = THFacingDirs.Right;
                            }
                        }
                    }

                    // The laser is updated every frame with the firing flag so it can switch on
                    // and off; bullets and grenades fire directly through mGun.Fire above.
                    if (mLaser != null)
                    {
                        mLaser.Update(elapsedFrames, firing, this, laserPos, laserPos, Vector2.Zero, angle, angle, SpriteEffects.None);
                    }
                }
            }
            
            base.UpdateInternal(realElapsedFrames);
        }

        public override void DrawWeapons(SpriteBatch spriteBatch, THCamera camera)
        {
            // Only the laser has anything to draw here.
            if (mLaser != null)
            {
                mLaser.DrawFront(spriteBatch, camera);
            }
        }
    }
}
