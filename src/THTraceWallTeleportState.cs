/*
 * Animates a sideways wall teleport. Only the sprite is drawn sliding in the facing direction, and
 * the real position stays put. Once the slide clears the collision width, the target spot is
 * tested. A clear spot moves the character there. A blocked spot keeps the start position, flashes
 * damage and reports failure to the HUD. Interrupt ends the effect early from outside.
 */
using System;
using Microsoft.Xna.Framework;

namespace WelveRex
{
	internal class THTraceWallTeleportState : THTraceState
	{
		private THFacingDirs mFacingDirAtStart;
		private Vector2 mOffset;
		private Vector2 mPositionAtStart;
		public override THCharacterState Init(THCharacter character)
		{
			base.Init(character);
			mFacingDirAtStart = character.GetFacing();
			mPositionAtStart = character.GetPosition();
			mOffset = Vector2.Zero;
			mTrace.SetGroundCreature(null);
			return this;
		}
		internal void Interrupt()
		{
			mTrace.SetGlitchTeleportState(THGlitchTeleportState.TELEPORT_FINISHED);
			THGame.GetGameplay().GetHUD().GetWallTeleportUI()
				.OnFailure();
			mTrace.mSprite.SetVisualOffset(Vector2.Zero);
			THGame.mGame.mAudio.mWallTeleportFailureSound.Play();
		}
		public override THCharacterState Update(float elapsedFrames)
		{
			Vector2 print = new Vector2(0f, 0f);
			// The slide moves 2 units per frame, and a facing other than Left or Right gives no
			// slide.
			if (mFacingDirAtStart == THFacingDirs.Right)
			{
				print = new Vector2(2f, 0f);
			}
			else if (mFacingDirAtStart == THFacingDirs.Left)
			{
				print = new Vector2(-2f, 0f);
			}
			mOffset += print * elapsedFrames;
			Vector2 pos = mPositionAtStart + mOffset;
			THCollidable spriteCollision = mTrace.mSprite.GetLocalCollisionBounds();
			// Example: with an extents X of 8, the test fires once the offset reaches 24, after 12
			// frames at 2 per frame.
			if (System.Math.Abs(mOffset.X) >= 16f + spriteCollision.GetExtents().X)
			{
				THCollisionResults cr;
				// Only the final spot is tested; the positions in between are visual only.
				if (THRectanglePhysics.ComputeCharacterVersusRoomCollision(mTrace, THGame.GetGameplay().GetCurrentRoom(), pos, spriteCollision, Vector2.Zero, elapsedFrames, true, out cr))
				{
					mTrace.SetPosition(mPositionAtStart);
					THGame.GetGameplay().GetHUD().GetWallTeleportUI()
						.OnFailure();
					THGame.mGame.mAudio.mWallTeleportFailureSound.Play();
					mTrace.SetDamageFlashFrames(87f);
				}
				else
				{
					mTrace.SetPosition(pos);
					THGame.mGame.mAudio.mWallTeleportSuccessSound.Play();
				}
				THGame.GetGameplay().GetHUD().GetWallTeleportUI()
					.StartHide();
				mTrace.GetSprite().SetVisualOffset(Vector2.Zero);
				mTrace.SetGlitchTeleportState(THGlitchTeleportState.TELEPORT_FINISHED);
				mTrace.mSprite.PlayAnimation("IdleAggro", true);
				mTrace.mIdleState.Init(mTrace);
				return mTrace.mIdleState.Update(elapsedFrames);
			}
			mTrace.mSprite.SetVisualOffset(mOffset);
			return this;
		}
	}
}
