/*
 * Drone death state: on entry it zeroes the drone's velocity, pauses its input and pushes a death
 * state for the current room onto the gameplay state manager. Afterwards Update keeps returning
 * itself, so the drone stays in this state from then on.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
    class THDroneDeathState : THDroneState
    {
        public override THCharacterState Init(THCharacter character)
        {
            base.Init(character);

            mDrone.mVelocity = new Vector2(0, 0);
            mDrone.GetInput().SetPaused(true);

            THGame.GetGameplay().GetStateManager().AddState(new THDeathState(THGame.GetGameplay().GetCurrentRoom(), mDrone));
            return this;
        }

        #region THCharacterState Members

        public override THCharacterState Update(float elapsedFrames)
        {
            return this;
        }

        #endregion
    }
}
