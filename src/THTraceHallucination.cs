/*
 * Shows a copy of Trace's sprite that stands idle until Trace comes within a set range, then turns
 * around and runs away. The key point read from the map object is saved as soon as it starts to
 * flee, so on later room activations it hides and removes itself at once. When its collision
 * bounds have fully left the room, it starts the matching dialogue cutscene if one exists and has
 * not been completed, and then dies.
 */
using System;
using System.Globalization;
using System.Diagnostics;
using log4net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Xml.Serialization;

namespace WelveRex
{
    // Stands there and looks like Trace. When Trace is near, the hallucination runs away,
    // and once it has left the room a dialogue may start.
    [THFactory(typeof(THTraceHallucination))]
    class THTraceHallucination : THCreature
    {
        private enum THTraceHallucinationState
        {
            IDLE,
            LEAVE,
        };

        private const float LEAVE_RANGE = 200.0f;
        private const float SPEED = 2.0f;

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("TraceHallucination", Create);
        }

        /// <summary>
        /// The flip arguments are not used. Facing comes from the map object's mFlipH in the
        /// constructor.
        /// </summary>
        public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            return new THTraceHallucination(content, creatureData, position, mapObject);
        }

        THTraceHallucinationState mState;

        String mKeyPoint;

        private float mLeaveRange = LEAVE_RANGE;

        public THTraceHallucination(ContentManager content, THCreatureData creatureData, Vector2 position, THMapObject mapObject) : base(content, creatureData, position)
        {
            THAimingSprite aimingSprite = THGame.GetGameplay().GetTrace().GetSprite() as THAimingSprite;
            // The sprite is a shallow clone of Trace's aiming sprite, so the hallucination looks
            // like Trace and plays animations by Trace's names, such as IdleAggro and Run.
            mSprite = aimingSprite.ShallowClone();

            mState = THTraceHallucinationState.IDLE;

            (mSprite as THAimingSprite).SetAiming(THAimingDirs.H);
            mSprite.PlayAnimation("IdleAggro", true);

            if (mapObject != null && mapObject.mFlipH)
            {
                // For this sprite, facing left is drawn with a horizontal flip.
                mFacing = THFacingDirs.Left;
                mSprite.SetFlip(SpriteEffects.FlipHorizontally);
            }
            else
            {
                mFacing = THFacingDirs.Right;
            }

            mKeyPoint = mapObject.GetProperty("KeyPoint");

            // LeaveRange overrides the default of 200 pixels. It is parsed with the invariant
            // culture, so it must use a dot as the decimal separator whatever the machine's
            // locale.
            string leaveRange = mapObject.GetProperty("LeaveRange");
            if (leaveRange != null)
            {
                mLeaveRange = float.Parse(leaveRange, CultureInfo.InvariantCulture);
            }
        }

        public override void OnRoomActivate()
        {
            base.OnRoomActivate();

            // If we've already completed the conversation, cleanup the hallucination
            if (THGame.mGame.GetCurrentSave().IsCompleted(mKeyPoint))
            {
                mSprite.SetVisible(false);
                SetDead();
            }
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused && mDamageStunFrames == 0)
            {
                THTrace trace = THGame.GetGameplay().GetTrace();

                switch (mState)
                {
                    case THTraceHallucinationState.IDLE:
                        {
                            // Distance is the straight-line length between the two positions, so
                            // height differences count too.
                            if ((trace.mPosition - mPosition).Length() < mLeaveRange)
                            {
                                mState = THTraceHallucinationState.LEAVE;
                                mSprite.PlayAnimation("Run", true);
                                // Saving the key point here, before the escape ends, is what makes
                                // OnRoomActivate remove the hallucination if Trace comes back.
                                THGame.mGame.GetCurrentSave().AddKeyPoint(mKeyPoint);

                                // It runs away from the side it faced: facing right it turns left
                                // and moves at -SPEED, and facing left it does the reverse.
                                if (mFacing == THFacingDirs.Right)
                                {
                                    mFacing = THFacingDirs.Left;
                                    mSprite.SetFlip(SpriteEffects.FlipHorizontally);
                                    mVelocity.X = -SPEED;
                                }
                                else
                                {
                                    mFacing = THFacingDirs.Right;
                                    mSprite.SetFlip(SpriteEffects.None);
                                    mVelocity.X = SPEED;
                                }
                            }
                        }
                        break;
                    case THTraceHallucinationState.LEAVE:
                        {
                            // Position changes without any tile collision, so walls do not stop
                            // the run.
                            mPosition += mVelocity * elapsedFrames;

                            if (!mSprite.GetWorldCollisionBounds().CreateBoundingRect().Intersects(
                                        THGame.GetGameplay().GetCurrentRoom().GetPixelBounds()))
                            {
                                // For a key point K, the cutscene looked up is DIALOGUE_K.
                                String dialogKeyPoint = "DIALOGUE_" + mKeyPoint;

                                // Start Conversation
                                if (THGame.mGame.GetCutsceneFactory().HasCutscene(dialogKeyPoint) &&
                                    !THGame.mGame.GetCurrentSave().IsCompleted(dialogKeyPoint))
                                {

                                    THCutsceneState cutscene = THGame.mGame.GetCutsceneFactory().CreateCutscene(dialogKeyPoint, THGame.GetGameplay().GetContent());

                                    THGame.mGame.AddUIState(cutscene);
                                }

                                // Death follows whether or not a cutscene starts, so the exit is
                                // handled only once.
                                SetDead();
                            }
                        }
                        break;
                }
            }

            base.UpdateInternal(elapsedFrames);
        }
    }
}
