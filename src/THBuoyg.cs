/*
 * A creature that drifts straight up or down at half a pixel per frame and bounces off the tile
 * map. Its glitch and its death spread to others of its kind in the current room. An ADDRESS
 * glitch on one is passed to every Buoyg in the room that does not already carry it. When an
 * ADDRESS-glitched one dies from damage, it hits all the others with its bomb weapon, and every
 * death also spawns a damaging explosion from that same weapon. The reentrance flag is static, so
 * all instances share it and it guards the whole chain rather than one creature.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;

namespace WelveRex
{
    class THBuoyg : THCreature
    {
        private static float SPEED = 0.5f;
        private THWeapon mDeathWeapon;

        public THBuoyg(ContentManager content, THCreatureData creatureData, Vector2 position) : base(content, creatureData, position)
        {
            mSprite.PlayAnimation("BuoygIdle");

            mPosition = position;
            mSprite.SetPosition(position);

            // Next(0, 2) yields 0 or 1, so the starting direction is a coin flip between +Y and
            // −Y.
            switch (mRandom.Next(0, 2))
            {
                case 0:
                    mVelocity = new Vector2(0, SPEED);
                    break;
                case 1:
                    mVelocity = new Vector2(0, -SPEED);
                    break;
            }

            // Fetched once here and used both for the chain damage in TakeDamage and for the
            // explosion in Die.
            mDeathWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("BuoygBomb");
        }

        public override void Glitch(THGlitchType glitchType)
        {
            base.Glitch(glitchType);

            if (glitchType == THGlitchType.ADDRESS)
            {
                THRoom currentRoom = THGame.GetGameplay().GetCurrentRoom();
                List<THGameObject> creatures = currentRoom.GetCreatures();
                for (int i = 0; i < creatures.Count; i++)
                {
                    THBuoyg buoyg = creatures[i] as THBuoyg;
                    if (buoyg != null)
                    {
                        // Buoygs that already carry the glitch are skipped, so each one is
                        // glitched only once while their own Glitch calls loop over the room in
                        // turn.
                        if (buoyg.IsGlitched(THGlitchType.ADDRESS) == false)
                            buoyg.Glitch(glitchType);
                    }
                }
            }
        }

        private static bool mPreventReentrance = false;
        public override THDamageResult TakeDamage(THWeapon weapon, THCharacter attacker, ref THCollisionResults collisionResults)
        {
            THDamageResult result = base.TakeDamage(weapon, attacker, ref collisionResults);

            // Only the first death in a chain fans out. The flag is set while the loop runs, so
            // Buoygs killed by the bomb inside it skip this block instead of damaging the room
            // again. It is cleared afterwards so a later chain can start.
            if (result == THDamageResult.DIED && IsGlitched(THGlitchType.ADDRESS) && !mPreventReentrance)
            {
                mPreventReentrance = true;
                THRoom currentRoom = THGame.GetGameplay().GetCurrentRoom();
                List<THGameObject> creatures = currentRoom.GetCreatures();
                for (int i = 0; i < creatures.Count; i++)
                {
                    THBuoyg buoyg = creatures[i] as THBuoyg;
                    if (buoyg != null && buoyg != this)
                        buoyg.TakeDamage(mDeathWeapon, this, ref collisionResults);
                }

                mPreventReentrance = false;
            }

            return result;
        }

        public override void Die()
        {
            base.Die();
            THSpriteExplosion explosion = THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion("BuoygExplosion", mPosition, mDeathWeapon, this, THAllegiance.NONE);
            explosion.SetCausesDamage(true);
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused)
            {
                bool collidedWithGround = false;

                THCollisionResults collisionResults;
                collidedWithGround = THRectanglePhysics.ComputeCollision(THGame.GetGameplay().GetCurrentTileMap(), mPosition, mSprite.GetLocalCollisionBounds().CreateBoundingRect(), mVelocity, elapsedFrames, false, out collisionResults);
                mPosition = collisionResults.mNewPosition;

                // On a ground hit the pre-collision velocity is negated instead of taking the
                // collision's new velocity, so the creature reverses at full speed. Otherwise the
                // collision result is kept.
                if (collidedWithGround)
                    mVelocity.Y = -mVelocity.Y;
                else
                    mVelocity = collisionResults.mNewVelocity;


                // The sprite is flipped vertically while the creature moves toward positive Y.
                if (mVelocity.Y > 0)
                    mSprite.SetFlip(SpriteEffects.FlipVertically);
                else
                    mSprite.SetFlip(SpriteEffects.None);


                mSprite.SetPosition(mPosition);
            }
            base.UpdateInternal(elapsedFrames);
        }
    }
}
