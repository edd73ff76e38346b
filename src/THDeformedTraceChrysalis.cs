/*
 * Defines the chrysalis that hatches the deformed trace boss. The factory returns null once the
 * save has completed the DeformedTrace entry, so no chrysalis appears after the boss is beaten. A
 * static counter shared by all chrysalises counts deaths. The death that brings the counter to
 * zero spawns the boss at that chrysalis's position, facing the same way.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    [THFactory(typeof(THDeformedTraceChrysalis))]	
    class THDeformedTraceChrysalis : THCreature
    {
        /// <summary>
        /// Each constructor resets this to 2 rather than adding to it, so after the last
        /// construction two BeginDeath calls are needed: 2 to 1, then 1 to 0, which spawns the
        /// boss.
        /// </summary>
        private static int mCrysalisCount = 2;

        private ContentManager mContent;

        private bool mFlipH;
        
        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("DeformedTraceChrysalis", Create);
        }
        
        public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            string defeatFlag = "DeformedTrace";
            if (!THGame.mGame.GetCurrentSave().IsCompleted(defeatFlag))
            {
                return new THDeformedTraceChrysalis(content, creatureData, position, flipH);
            }
            
            return null;
        }

        public THDeformedTraceChrysalis(ContentManager content, THCreatureData creatureData, Vector2 position, bool flipH) : base(content, creatureData, position)
        {
            mCrysalisCount = 2;
            mContent = content;
            mSprite.PlayAnimation("DeformedTraceCrysalisIdle", true);
            mFlipH = flipH;
            mSprite.SetPosition(position);
            if(flipH){
                mSprite.SetFlip(SpriteEffects.FlipHorizontally);
            }

        }
        
        public override void Glitch(THGlitchType glitchType)
        {
            base.Glitch(glitchType);
        }

        public override void BeginDeath()
        {
            GetAdditionalSound("Roar1").Play();
            // Sets mIsDying directly instead of calling base.BeginDeath, and Die has no body, so
            // the base death code never runs and the explode animation is left playing.
            mIsDying = true;
            mSprite.PlayAnimation("DeformedTraceCrysalisExplode", true);
            mCrysalisCount--;
            if (mCrysalisCount == 0)
            {
                // Uses the area map's content manager rather than the one stored in mContent.
                THDeformedTrace trace = (THDeformedTrace)THGame.GetGameplay().GetCreatureFactory().Create(THGame.GetGameplay().GetCurrentRoom().GetAreaMap().mContent, null, "DeformedTrace", mPosition, mFlipH);
                THGame.GetGameplay().GetCurrentRoom().AddCreature(trace);
            }
        }

        public override void Die()
        {
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            base.UpdateInternal(elapsedFrames);
        }
    }
}
