using System;
using Microsoft.Xna.Framework.Input;
using WelveRex;
using Xunit;
using static WelveRex.Tests.GameHarness;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace WelveRex.Tests
{
    /// <summary>
    /// The dream: MantaBoss's death starts THDreamState (defeat cutscene, collapse, rescue,
    /// dream cutscene, Area6's Ophelia, camera pan, wake-up, meeting). The test continues a save
    /// at Ophelia's station in the third slot and ends on the title.
    /// </summary>
    public class DreamTests : IDisposable
    {
        const int SLOT = 2;

        public void Dispose()
        {
            ReleaseAllKeys();
            if (Game.mStateManager.GetStateCount() > 0 && Game.mStateManager.GetState(0) is THGameplayState)
                LeaveToTitle();
        }

        static string Room => Gameplay.GetCurrentArea().GetName() + "/" + Gameplay.GetCurrentRoom().GetName();

        /// <summary>
        /// Left from the station, up the step and through the door: in the boss room the player's
        /// keys fly MantaBoss while Trace, driven by the boss's input override, shoots it down
        /// (here no key is pressed). Its death runs the dream, pressing Space through the
        /// cutscenes, to Trace waking at Ophelia's station with the input back in the player's hands.
        /// </summary>
        [Fact]
        public void MantaBossDeathDreamsTraceIntoOphelia()
        {
            string[] passed = { "DIALOGUE_IntroCutscene", "DIALOGUE_WakeUp", "DIALOGUE_WhatIsThisPlace", "MESSAGE_SaveHint" };
            Continue(PreparedSave("Area6", "Ophelia", passed, equipped: true, "DataDisruptor"), SLOT);
            Vector2 station = Gameplay.GetCurrentRoom().GetSaveStation().GetWorldCollisionBounds().CreateBoundingRect().GetBottomCenter();
            Holding(Keys.Left, () => Until(() => Trace.GetPosition().X < 600, "the step"));
            Hold(20, Keys.Left, Keys.Space);
            Holding(Keys.Left, () => Until(() => TopState is THRoomTransition, "the boss room door", 300));
            Until(() => TopState is THGameplayState && Room == "Area6/MantaRoom" && !Game.mInput.GetPaused(), "the boss fight", 900);
            THBoss boss = Gameplay.GetCurrentRoom().GetBoss();
            Assert.IsType<THMantaBoss>(boss);
            Assert.NotNull(Trace.GetInputOverride());
            Until(() => Save.IsCompleted("MantaBoss"), "Trace to shoot MantaBoss down", 1800);
            Until(() => Gameplay.GetStateManager().GetStateCount() > 0, "the dream", 200);
            Assert.IsType<THDreamState>(Gameplay.GetStateManager().GetState(0));
            Assert.Null(Trace.GetInputOverride());

            for (int i = 0; i < 600 && !(Save.IsCompleted("DIALOGUE_MeetOphelia_COMPLETED") && TopState is THGameplayState); ++i)
            {
                if (TopState is THCutsceneState)
                    Press(Keys.Space);
                else
                    Frames(6);
            }
            Assert.True(Save.IsCompleted("DIALOGUE_MantaBossDefeat_COMPLETED") && Save.IsCompleted("FeverDream") && Save.IsCompleted("DIALOGUE_Dream_COMPLETED"));
            WaitForControl();
            Assert.Equal("Area6/Ophelia", Room);
            Assert.Equal(0, Gameplay.GetStateManager().GetStateCount());
            Assert.Equal(station, Trace.GetPosition());
            Hold(Keys.Left, 30);
            Assert.True(Trace.GetPosition().X < station.X);
            LeaveToTitle();
        }
    }
}
