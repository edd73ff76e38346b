/*
 * Terminal drone state: Init stops the drone, pauses its input and pushes a THDeathState for the
 * current room onto the gameplay state manager, and Update keeps returning itself.
 */
namespace WelveRex
{
    class THDroneDeathState : THDroneState
    {
        public override THCharacterState Init(THCharacter character)
        {
            base.Init(character);

            mDrone.mVelocity = new Microsoft.Xna.Framework.Vector2(0.0f, 0.0f);
            mDrone.GetInput().SetPaused(true);
            THGame.GetGameplay().GetStateManager().AddState(new THDeathState(THGame.GetGameplay().GetCurrentRoom(), mDrone));

            return this;
        }

        public override THCharacterState Update(float elapsedFrames)
        {
            return this;
        }
    }
}
