/*
 * Builds and drives the backgrounds of one named set. Create makes one THBackground subclass per
 * data entry according to its type and ignores types that have no case. The other methods forward
 * to every background in list order, and Draw passes the call only to backgrounds on the requested
 * layer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
namespace WelveRex
{
	internal class THBackgroundSet
	{
		public THBackgroundSetData mBackgroundSetData;
		public List<THBackground> mBackgrounds;
		public THBackgroundSet(THBackgroundSetData data)
		{
			this.mBackgroundSetData = data;
			this.mBackgrounds = new List<THBackground>();
		}

		public static THBackgroundSet Create(ContentManager content, THBackgroundSetData backgroundSetData)
		{
			THBackgroundSet backgroundSet = new THBackgroundSet(backgroundSetData);
			foreach (THBackgroundData backgroundData in backgroundSetData.mBackgrounds)
			{
				switch (backgroundData.mType)
				{
				case THBackgroundType.BITMAP:
					backgroundSet.mBackgrounds.Add(new THBitmapBackground(content, backgroundData));
					break;
				case THBackgroundType.SPRITE:
					backgroundSet.mBackgrounds.Add(new THSpriteBackground(content, backgroundData));
					break;
				case THBackgroundType.GRADIENT:
					backgroundSet.mBackgrounds.Add(new THGradientBackground(content, backgroundData));
					break;
				case THBackgroundType.BREACH:
					backgroundSet.mBackgrounds.Add(new THBreachBackground(content, backgroundData));
					break;
				case THBackgroundType.PARTICLE:
					backgroundSet.mBackgrounds.Add(new THParticleBackground(content, backgroundData));
					break;
				}
			}
			// Reversing puts the data's last entry first, so it is updated and drawn before the
			// earlier entries.
			backgroundSet.mBackgrounds.Reverse();
			return backgroundSet;
		}

		/// <summary>
		/// Sets one alpha on every background in the set.
		/// </summary>
		internal void SetAlpha(float alpha)
		{
			foreach (THBackground background in this.mBackgrounds)
			{
				background.SetAlpha(alpha);
			}
		}

		internal void Shutdown()
		{
			foreach (THBackground background in this.mBackgrounds)
			{
				background.Shutdown();
			}
		}

		internal void Update(float elapsedFrames, THCamera camera)
		{
			foreach (THBackground background in this.mBackgrounds)
			{
				background.Update(elapsedFrames, camera);
			}
		}

		public virtual void DrawCellularAutomata(SpriteBatch spriteBatch)
		{
			foreach (THBackground background in this.mBackgrounds)
			{
				background.DrawCellularAutomata(spriteBatch);
			}
		}

		/// <summary>
		/// Draws only the backgrounds whose layer matches, in list order.
		/// </summary>
		internal void Draw(SpriteBatch spriteBatch, THCamera camera, Vector2 roomPos, float brightness, THRenderLayer layer)
		{
			foreach (THBackground background in this.mBackgrounds)
			{
				if (background.GetLayer() == layer)
				{
					background.Draw(spriteBatch, camera, roomPos, brightness);
				}
			}
		}
	}
}
