/*
 * A wall-mounted creature that clings to a solid tile beside its spawn point and stays in a peek
 * state until the hero's collision centre comes within a narrow horizontal band. It then launches
 * horizontally at a fixed speed. It clings to the next wall its body fully enters, or, when
 * carrying the ADDRESS glitch, it writes tiles into the map along its trail. Both animation speeds
 * are scaled from the current music track's frames per beat. State lives in mState, mFacing and
 * mAttachedDir, and Attach is the single place that resets all three.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Xml.Linq;

namespace WelveRex
{
    [THFactory( typeof( THTrapClaw ) )]
    class THTrapClaw : THCreature
    {
        /// <summary>
        /// Horizontal velocity in units per elapsed frame while in ATTACK; the sign comes from
        /// mFacing.
        /// </summary>
        private static float SPEED = 5.0f;
        private enum THTrapClawStates { PEEK, ATTACK };
        /// <summary>
        /// The trigger box is wide and shallow: the hero must be within 24 units vertically and 256
        /// horizontally of mPosition.
        /// </summary>
        private static float HORIZONTAL_ATTACK_RANGE = 256.0f;
        private static float VERTICAL_ATTACK_RANGE = 24.0f;

        private THCollisionDirs mAttachedDir;
        private THTrapClawStates mState;
        /// <summary>
        /// Set only for the "TrapClaw_Gamma" variant; it changes which tile value the ADDRESS
        /// glitch writes.
        /// </summary>
        private bool mIsGamma;

        /// <summary>
        /// All three variant names map to the same Create, so variants are told apart later by
        /// creatureData.mName.
        /// </summary>
        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate( "TrapClaw", Create );
            THCreatureFactory.AddDelegate( "TrapClaw_Meta", Create );
            THCreatureFactory.AddDelegate( "TrapClaw_Gamma", Create );
        }

        public static THCreature Create( ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV )
        {
            return new THTrapClaw( content, creatureData, position );
        }

        public THTrapClaw( ContentManager content, THCreatureData creatureData, Vector2 position )
            : base( content, creatureData, position )
        {
            mPosition = position;

            if ( creatureData.mName == "TrapClaw_Gamma" )
            {
                mIsGamma = true;
            }

            // The one-unit upward nudge makes a position lying exactly on a tile boundary resolve
            // to the tile above. For example, (40, 64) gives tile (2, 3).
            Vector2 tilePos = new Vector2( (float)Math.Floor( position.X / 16 ), (float)Math.Floor( (position.Y - 1) / 16 ) );
            
            // The left neighbour is tested first, so a claw between two solid tiles attaches left.
            // If neither side is solid, Attach is never called and the position is left unsnapped.
            if ( THGame.GetGameplay().GetCurrentTileMap().GetTilePassable( new Vector2( tilePos.X - 1, tilePos.Y ) ) == false )
            {
                Attach( THCollisionDirs.Left );
                // With tilePos (2, 3) this gives X = 32, the left edge of the claw's own tile (the
                // face of the wall), and Y is lifted by 8.
                mPosition.X = tilePos.X * 16;
                mPosition.Y -= 8.0f;
            }
            else if ( THGame.GetGameplay().GetCurrentTileMap().GetTilePassable( new Vector2( tilePos.X + 1, tilePos.Y ) ) == false )
            {
                Attach( THCollisionDirs.Right );
                mPosition.X = ( tilePos.X + 1 ) * 16;
                mPosition.Y -= 8.0f;
            }

            mSprite.SetPosition( mPosition );
            // A random starting frame keeps neighbouring claws from peeking in lockstep.
            mSprite.SetFrameIndex( THGame.mGame.GetDateTimeRandom().Next( 0, mSprite.GetKeyFrameCount() ) );
        }

        internal void Attach( THCollisionDirs AttachDir )
        {
            mSprite.PlayAnimation( "TrapClawPeak", true );
            // The stretch is track frames per beat divided by the animation duration. With 30 and
            // 15 that is 2, and it is doubled to 4 for the slow peek cycle.
            float framesPerAnimFrame = THGame.mGame.mAudio.GetCurrentTrack().GetFramesPerBeat() / mSprite.GetCurrentAnimation().GetDuration();
            mSprite.SetTimeStretch( framesPerAnimFrame * 2.0f );
            mState = THTrapClawStates.PEEK;

            switch ( AttachDir )
            {
                case THCollisionDirs.Left:
                    // A claw attached to a left wall faces right, away from the wall, and uses the
                    // unflipped sprite.
                    mFacing = THFacingDirs.Right;
                    mSprite.SetFlip( SpriteEffects.None );
                    break;
                case THCollisionDirs.Right:
                    mFacing = THFacingDirs.Left;
                    mSprite.SetFlip( SpriteEffects.FlipHorizontally );
                    break;
            }

            mAttachedDir = AttachDir;
        }


        override protected void UpdateInternal( float elapsedFrames )
        {
            if ( mIsAlive && !mPaused )
            {
                if ( mState == THTrapClawStates.PEEK )
                {
                    THCollidable hBounds = THGame.GetGameplay().GetHero().GetWorldCollisionBounds();
                    // The offset runs from the claw's anchor to the hero's collision centre, and
                    // each axis is tested separately against its own range.
                    Vector2 offset = hBounds.GetCenter() - mPosition;
                    float verticalDist = Math.Abs( offset.Y );
                    float horizontalDist = Math.Abs( offset.X );

                    if ( verticalDist <= VERTICAL_ATTACK_RANGE && horizontalDist <= HORIZONTAL_ATTACK_RANGE )
                    {
                        THSpriteExplosion e = THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion( "TrapClawDebris", mPosition, null, null, GetAllegiance() );

                        // The debris sprite is flipped the opposite way from the claw's own flip
                        // convention.
                        if ( mFacing == THFacingDirs.Left )
                        {
                            mVelocity.X = -SPEED;
                            e.mSprite.SetFlip( SpriteEffects.None );
                        }
                        else
                        {
                            mVelocity.X = SPEED;
                            e.mSprite.SetFlip( SpriteEffects.FlipHorizontally );
                        }

                        mSprite.PlayAnimation( "TrapClawAttack", true );
                        float framesPerAnimFrame = THGame.mGame.mAudio.GetCurrentTrack().GetFramesPerBeat() / mSprite.GetCurrentAnimation().GetDuration();
                        // A factor of 0.25 instead of 2 makes the attack animation play far faster
                        // than the peek animation, relative to the same beat length.
                        mSprite.SetTimeStretch( framesPerAnimFrame * 0.25f );
                        mState = THTrapClawStates.ATTACK;
                        GetAdditionalSound( "Roar2" ).Play();
                    }
                    else if ( mSprite.GetFrameIndex() == 6 && mSprite.GetPreviousFrameIndex() != 6 )
                    {
                        if ( offset.Length() < 480.0f )
                        {
                            GetAdditionalSound( "Roar1" ).Play();
                        }
                    }
                }
                else if ( mState == THTrapClawStates.ATTACK )
                {
                    // Position advances before any tile tests, so the checks below see this
                    // frame's movement.
                    mPosition += mVelocity * elapsedFrames;

                    THTileMap tileMap = THGame.GetGameplay().GetCurrentTileMap();
                    Vector2 moveDir;
                    Vector2 testPos;

                    // moveDir is the leading edge of the collision bounds in the travel direction,
                    // and testPos is the trailing edge, both at the claw's Y.
                    if ( mFacing == THFacingDirs.Left )
                    {
                        moveDir = new Vector2( mSprite.GetWorldCollisionBounds().GetLeft(), mPosition.Y );
                        testPos = new Vector2( mSprite.GetWorldCollisionBounds().GetRight(), mPosition.Y );
                    }
                    else
                    {
                        moveDir = new Vector2( mSprite.GetWorldCollisionBounds().GetRight(), mPosition.Y );
                        testPos = new Vector2( mSprite.GetWorldCollisionBounds().GetLeft(), mPosition.Y );
                    }

                    if ( ( mGlitchTypes & THGlitchType.ADDRESS ) != 0 )
                    {
                        // Multiplying by 0.0625 divides by the 16-unit tile size; the int cast
                        // then truncates toward zero.
                        Vector2 tilePos = testPos * 0.0625f;
                        int testX = (int)tilePos.X;
                        int testY = (int)tilePos.Y;

                        int tileIndex = tileMap.GetTileIndex( testX, testY );

                        THAreaMap area = THGame.GetGameplay().GetCurrentArea();
                        THRoom room = THGame.GetGameplay().GetCurrentRoom();

                        // Tiles already handled by the room's damageable-tile system are left
                        // untouched.
                        if ( room.GetDamageableTile( tileIndex ) == null )
                        {
                            if ( tileMap.GetPassable( tileIndex ) )
                            {
                                RectangleF bounds = tileMap.GetBounds( tileIndex );
                                bool writeBeamTile = false;
                                // No tile is written while Trace overlaps it. Drone is checked
                                // below only when it is the active hero.
                                writeBeamTile |= bounds.Intersects( THGame.GetGameplay().GetTrace().GetWorldCollisionBounds().CreateBoundingRect() );

                                if ( writeBeamTile == false && THGame.GetGameplay().GetDrone().GetIsActiveHero() )
                                {
                                    writeBeamTile |= bounds.Intersects( THGame.GetGameplay().GetDrone().GetWorldCollisionBounds().CreateBoundingRect() );
                                }

                                if ( writeBeamTile == false )
                                {
                                    // The defaults are 110, then 72 for the Gamma variant, or else
                                    // 21 when the area name contains "Area1".
                                    uint tileVal = 110;

                                    if ( mIsGamma )
                                        tileVal = 72;
                                    else if ( area.GetName().Contains("Area1") )
                                        tileVal = 21;

                                    tileMap.SetNewTileSetTile( tileIndex, tileVal );

                                    // The lookup is repeated because writing the tile may give the
                                    // room a damageable tile at this index. If one exists with a
                                    // positive reconstruct time, it is destroyed at once and
                                    // queued to rebuild.
                                    THDamageableTile dTile = room.GetDamageableTile( tileIndex );
                                    if ( dTile != null && dTile.GetDamageableTileData().mTimeUntilReconstruct > 0 )
                                    {
                                        dTile.Destruct( true );
                                        dTile.RequestReconstruction();
                                    }
                                }
                            }
                            else if ( tileMap.GetPointPassable( moveDir ) == false )
                            {
                                Die();
                                return;
                            }
                        }
                    }
                    else if ( tileMap.GetPointPassable( moveDir ) == false && tileMap.GetPointPassable( testPos ) == false )
                    {
                        if ( mFacing == THFacingDirs.Left )
                        {
                            Attach( THCollisionDirs.Left );
                            // Moving left snaps X to the right edge of the tile holding the
                            // trailing point. For example, testPos.X of 37 gives (2 + 1) * 16 =
                            // 48.
                            mPosition.X = ( (float)Math.Floor( testPos.X / 16 ) + 1 ) * 16;
                            THSpriteExplosion e = THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion( "TrapClawDebris", mPosition, null, null, THAllegiance.NONE );
                            e.mSprite.SetFlip( SpriteEffects.FlipHorizontally );
                        }
                        else
                        {
                            Attach( THCollisionDirs.Right );
                            // Moving right snaps X to the left edge of the trailing point's tile.
                            // Attach has already returned the state to PEEK.
                            mPosition.X = (float)Math.Floor( testPos.X / 16 ) * 16;
                            THSpriteExplosion e = THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion( "TrapClawDebris", mPosition, null, null, THAllegiance.NONE );
                            e.mSprite.SetFlip( SpriteEffects.None );
                        }
                    }
                    else if ( mSprite.GetFrameIndex() == 0 && mSprite.GetPreviousFrameIndex() != 0 )
                    {
                        GetAdditionalSound( "Roar3" ).Play();
                    }

                    mSprite.SetPosition( mPosition );
                }
            }

            // Reached in every case except the glitch death path above.
            base.UpdateInternal( elapsedFrames );
        }
    }
}
