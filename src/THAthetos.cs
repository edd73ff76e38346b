/*
 * Defines a creature registered with the creature factory under "Athetos". It only picks its idle
 * animation when spawned and reacts to its own death: it requests its trophy when dying begins and
 * records a speedrun checkpoint named after its creature data when death completes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;


namespace WelveRex
{
	[THFactory(typeof(THAthetos))]
	internal class THAthetos : THCreature
	{
		public static void AddToFactory()
		{
			THCreatureFactory.AddDelegate("Athetos", Create);
		}

		/// <summary>
		/// Factory delegate. The map object and the two flip flags are ignored, so this creature is
		/// spawned without flipping.
		/// </summary>
		public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
		{
			return new THAthetos(content, creatureData, position);
		}

		public THAthetos(ContentManager content, THCreatureData creatureData, Vector2 position) : base(content, creatureData, position)
		{
			// The save's mJustinBailey flag is read only here, so it fixes which idle animation
			// this instance plays for its whole life.
			if (THGame.mGame.GetCurrentSave().mJustinBailey)
			{
				mSprite.PlayAnimation("AthetosIdleLeotard", true);
			}
			else
			{
				mSprite.PlayAnimation("AthetosIdle", true);
			}
			mPosition = position;
			mSprite.SetPosition(position);
		}

		protected override void UpdateInternal(float elapsedFrames)
		{
			float realElapsedFrames = elapsedFrames;
			if (mIsAlive && !mPaused)
			{
			}
			base.UpdateInternal(realElapsedFrames);
		}

		public override void BeginDeath()
		{
			base.BeginDeath();
			// The trophy manager's Unlock also refuses most trophies once cheats are used, so the
			// trophy can stay locked after this call.
			if (!THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Athetos))
			{
				THGame.mGame.GetTrophyManager().Unlock(THTrophies.Athetos);
			}
		}

		public override void Die()
		{
			base.Die();
			THGame.mGame.GetCurrentSave().AddSpeedrunCheckpoint(mCreatureData.mName);
		}
	}
}
