using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace WelveRex.Source.Engine.Console
{
    /// <summary>
    /// Emulator-style save state for the practice menus (SECRETWINDOW code): F1 stores the active
    /// hero's area, room and position, F2 puts the hero back there. Gameplay calls EmuHotkeys each
    /// frame while the cheat is on.
    /// </summary>
    class EmulatorStates
    {
        private string mAreaName;
        private string mRoomName;
        private Vector2 mPosition;

        public void EmuHotkeys()
        {
            THHero hero = THGame.GetGameplay().GetHero();
            if (THGame.mGame.mInput.KeyDepressed(Keys.F1))
            {
                mAreaName = hero.GetCurrentAreaName();
                mRoomName = hero.GetCurrentRoomName();
                mPosition = hero.GetPosition();
                THGame.mGame.mAudio.mGenericConfirmSound.Play();
            }
            else if (THGame.mGame.mInput.KeyDepressed(Keys.F2))
            {
                // Nothing has been stored yet.
                if (mAreaName == null)
                {
                    THGame.mGame.mAudio.mGenericInvalidSound.Play();
                    return;
                }
                THGame.GetGameplay().LoadArea(hero, mAreaName, mRoomName);
                hero.SetPosition(mPosition);
                THGame.mGame.mAudio.mGenericConfirmSound.Play();
            }
        }
    }
}
