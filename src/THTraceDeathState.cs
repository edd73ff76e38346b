/*
 * Freezes the character on death: it counts the death in the save, stops motion, pauses input and
 * pushes a death sequence, and Update then idles.
 */
using Microsoft.Xna.Framework;

namespace WelveRex
{
	internal class THTraceDeathState : THTraceState
	{
		public override THCharacterState Init(THCharacter character)
		{
			base.Init(character);
			THGame.mGame.GetCurrentSave().mNumDeaths++;
			mTrace.mVelocity = new Vector2(0f, 0f);
			mTrace.RetractDrill();
			mTrace.ActivateForceShield(false);
			mTrace.GetInput().SetPaused(true);
			// Takes hero status back from the drone so the death sequence follows this character.
			if (THGame.GetGameplay().GetHero() == THGame.GetGameplay().GetDrone())
			{
				THGame.GetGameplay().SetHero(mTrace);
			}
			THGame.GetGameplay().GetStateManager().AddState(new THDeathState(THGame.GetGameplay().GetCurrentRoom(), mTrace));
			return this;
		}
		public override THCharacterState Update(float elapsedFrames)
		{
			return this;
		}
	}
}
