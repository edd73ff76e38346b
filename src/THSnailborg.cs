/*
 * Crawls around solid tiles while clinging to one face, turning at outer and inner corners on a
 * 16-unit tile grid. The constructor probes the cells beside and above the spawn point to choose a
 * surface (left wall, right wall, ceiling, else floor) and a starting direction. Attach rotates
 * the sprite and records mAttachedDir, which the update and subclasses read. Each update moves by
 * velocity, then tests the current face in two ways. If the whole body overhangs empty space, it
 * wraps onto the adjacent outer face. If a solid tile lies ahead, it climbs onto that tile. Each
 * turn snaps position to a tile edge.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System;

namespace WelveRex
{
	[THFactory(typeof(THSnailborg))]
	internal class THSnailborg : THCreature
	{
		/// <summary>
		/// Direction of travel along the surface; subclasses use it to tell horizontal crawling
		/// from vertical.
		/// </summary>
		public SnailborgMovingDirs mMovingDir = SnailborgMovingDirs.Left;

		public THCollisionDirs mAttachedDir = THCollisionDirs.Bottom;

		public static void AddToFactory()
		{
			THCreatureFactory.AddDelegate("Snailborg", new THCreatureCreationDelegate(THSnailborg.Create));
			// Both factory names build the same creature.
			THCreatureFactory.AddDelegate("Snailborg_Meta", new THCreatureCreationDelegate(THSnailborg.Create));
		}

		public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
		{
			return new THSnailborg(content, creatureData, position, "Snailborg");
		}

		public THSnailborg(ContentManager content, THCreatureData creatureData, Vector2 position, string baseName) : base(content, creatureData, position)
		{
			this.mSprite.PlayAnimation(baseName + "Walk", true);
			this.mSprite.SetLockToBeat(true);
			// Tile cell of the spawn point. Subtracting 1 from Y maps a point on a tile's top edge
			// to the open cell above it. For example, Y = 32 gives cell 1.
			Vector2 tilePos = new Vector2((float)Math.Floor((double)(position.X / 16f)), (float)Math.Floor((double)((position.Y - 1f) / 16f)));
			if (!THGame.GetGameplay().GetCurrentTileMap().GetTilePassable(new Vector2(tilePos.X - 1f, tilePos.Y)))
			{
				// A solid tile to the left puts the crawler on that wall, snapped to the cell's
				// left edge and raised 8 units, crawling down.
				this.Attach(THCollisionDirs.Left);
				this.mPosition.X = tilePos.X * 16f;
				this.mPosition.Y -= 8f;
				this.mMovingDir = SnailborgMovingDirs.DOWN;
				this.mVelocity.Y = SnailborgFlags.SPEED;
			}
			else if (!THGame.GetGameplay().GetCurrentTileMap().GetTilePassable(new Vector2(tilePos.X + 1f, tilePos.Y)))
			{
				this.Attach(THCollisionDirs.Right);
				this.mPosition.X = (tilePos.X + 1f) * 16f;
				this.mPosition.Y -= 8f;
				this.mMovingDir = SnailborgMovingDirs.UP;
				this.mVelocity.Y = -SnailborgFlags.SPEED;
			}
			else if (!THGame.GetGameplay().GetCurrentTileMap().GetTilePassable(new Vector2(tilePos.X, tilePos.Y - 1f)))
			{
				this.mPosition.Y = tilePos.Y * 16f;
				this.Attach(THCollisionDirs.Top);
				this.mMovingDir = SnailborgMovingDirs.Left;
				this.mVelocity.X = -SnailborgFlags.SPEED;
			}
			else
			{
				// With no solid neighbour found, it stands on the floor and crawls right.
				this.Attach(THCollisionDirs.Bottom);
				this.mMovingDir = SnailborgMovingDirs.Right;
				this.mVelocity.X = SnailborgFlags.SPEED;
			}
			this.mSprite.SetPosition(position);
		}

		/// <summary>
		/// Angles: 0° on a floor, 180° on a ceiling, 90° on a left wall, 270° on a right wall.
		/// </summary>
		internal void Attach(THCollisionDirs AttachDir)
		{
			switch (AttachDir)
			{
			case THCollisionDirs.Bottom:
				this.mSprite.SetAngle(THUtil.DegreesToRadians(0f));
				break;
			case THCollisionDirs.Top:
				this.mSprite.SetAngle(THUtil.DegreesToRadians(180f));
				break;
			case THCollisionDirs.Left:
				this.mSprite.SetAngle(THUtil.DegreesToRadians(90f));
				break;
			case THCollisionDirs.Right:
				this.mSprite.SetAngle(THUtil.DegreesToRadians(270f));
				break;
			}
			this.mAttachedDir = AttachDir;
		}

		public override void Glitch(THGlitchType glitchType)
		{
			base.Glitch(glitchType);
		}

		private bool PointPassable(Vector2 point)
		{
			// For a plain THSnailborg (not a subclass) under the ADDRESS glitch, every probe
			// reports open space, so the outer-corner branch is taken on every update.
			return false | (this.IsGlitched(THGlitchType.ADDRESS) && base.GetType() == typeof(THSnailborg)) || THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(point);
		}

		protected override void UpdateInternal(float elapsedFrames)
		{
			if (this.mIsAlive && !this.mPaused && this.mDamageStunFrames == 0f)
			{
				// Position advances before the probes, so the tests below see where the body is
				// now.
				this.mPosition += this.mVelocity * elapsedFrames;
				RectangleF bounds = this.GetWorldCollisionBounds().CreateBoundingRect();
				if (this.mAttachedDir == THCollisionDirs.Bottom)
				{
					// Both bottom corners hang over empty space, meaning it has walked off an
					// edge, so it wraps down onto the side face of the tile it left.
					if (this.PointPassable(new Vector2(bounds.Left, this.mPosition.Y + 1f)) && this.PointPassable(new Vector2(bounds.Right, this.mPosition.Y + 1f)))
					{
						this.mVelocity.X = 0f;
						this.mVelocity.Y = SnailborgFlags.SPEED;
						// This shifts position by half the body width minus one across the turn.
						// For example, a body width of 16 gives a 7-unit shift.
						this.mPosition.Y -= bounds.Width / 2f - 1f;
						if (this.mMovingDir == SnailborgMovingDirs.Right)
						{
							// This snaps X down to a tile edge; for example, X = 37 becomes 32. On
							// the other side, adding 16 gives 48, the next edge.
							this.mPosition.X -= this.mPosition.X % 16f;
							this.Attach(THCollisionDirs.Left);
						}
						else
						{
							this.mPosition.X -= this.mPosition.X % 16f;
							this.mPosition.X += 16f;
							this.Attach(THCollisionDirs.Right);
						}
						this.mMovingDir = SnailborgMovingDirs.DOWN;
					}
					else if (this.mMovingDir == SnailborgMovingDirs.Right)
					{
						// A solid point just above the floor at the leading edge is a wall ahead,
						// so it turns up that wall.
						if (!this.PointPassable(new Vector2(bounds.Right, this.mPosition.Y - 1f)))
						{
							this.mVelocity.X = 0f;
							this.mVelocity.Y = -SnailborgFlags.SPEED;
							this.mPosition.Y -= bounds.Width / 2f - 1f;
							this.mPosition.X -= this.mPosition.X % 16f;
							this.mPosition.X += 16f;
							this.Attach(THCollisionDirs.Right);
							this.mMovingDir = SnailborgMovingDirs.UP;
						}
					}
					else if (this.mMovingDir == SnailborgMovingDirs.Left && !this.PointPassable(new Vector2(bounds.Left, this.mPosition.Y - 1f)))
					{
						this.mVelocity.X = 0f;
						this.mVelocity.Y = -SnailborgFlags.SPEED;
						this.mPosition.Y -= bounds.Width / 2f - 1f;
						this.mPosition.X -= this.mPosition.X % 16f;
						this.Attach(THCollisionDirs.Left);
						this.mMovingDir = SnailborgMovingDirs.UP;
					}
				}
				else if (this.mAttachedDir == THCollisionDirs.Left)
				{
					// On a left wall, empty space beyond both ends means it passed the wall's end.
					// It wraps onto the top or bottom face, depending on whether it was going down
					// or up.
					if (this.PointPassable(new Vector2(this.mPosition.X - 1f, bounds.Top)) && this.PointPassable(new Vector2(this.mPosition.X - 1f, bounds.Bottom)))
					{
						this.mVelocity.X = -SnailborgFlags.SPEED;
						this.mVelocity.Y = 0f;
						this.mPosition.X += bounds.Width / 2f - 1f;
						if (this.mMovingDir == SnailborgMovingDirs.DOWN)
						{
							this.mPosition.Y -= this.mPosition.Y % 16f;
							this.Attach(THCollisionDirs.Top);
						}
						else
						{
							this.mPosition.Y -= this.mPosition.Y % 16f;
							this.mPosition.Y += 16f;
							this.Attach(THCollisionDirs.Bottom);
						}
						this.mMovingDir = SnailborgMovingDirs.Left;
					}
					else if (this.mMovingDir == SnailborgMovingDirs.DOWN)
					{
						// Solid ground just past the lower end of the body is a floor ahead, so it
						// turns onto that floor and heads right.
						if (!this.PointPassable(new Vector2(this.mPosition.X + 1f, bounds.Bottom)))
						{
							this.mVelocity.X = SnailborgFlags.SPEED;
							this.mVelocity.Y = 0f;
							this.mPosition.X += bounds.Width / 2f - 1f;
							this.mPosition.Y -= this.mPosition.Y % 16f;
							this.mPosition.Y += 16f;
							this.Attach(THCollisionDirs.Bottom);
							this.mMovingDir = SnailborgMovingDirs.Right;
						}
					}
					else if (this.mMovingDir == SnailborgMovingDirs.UP && !this.PointPassable(new Vector2(this.mPosition.X + 1f, bounds.Top)))
					{
						this.mVelocity.X = SnailborgFlags.SPEED;
						this.mVelocity.Y = 0f;
						this.mPosition.X += bounds.Width / 2f - 1f;
						this.mPosition.Y -= this.mPosition.Y % 16f;
						this.Attach(THCollisionDirs.Top);
						this.mMovingDir = SnailborgMovingDirs.Right;
					}
				}
				else if (this.mAttachedDir == THCollisionDirs.Top)
				{
					// On a ceiling, empty space above both corners means it crawled off the
					// ceiling's edge, so it wraps up onto the side face.
					if (this.PointPassable(new Vector2(bounds.Left, this.mPosition.Y - 1f)) && this.PointPassable(new Vector2(bounds.Right, this.mPosition.Y - 1f)))
					{
						this.mVelocity.X = 0f;
						this.mVelocity.Y = -SnailborgFlags.SPEED;
						this.mPosition.Y += bounds.Width / 2f - 1f;
						if (this.mMovingDir == SnailborgMovingDirs.Right)
						{
							this.mPosition.X -= this.mPosition.X % 16f;
							this.Attach(THCollisionDirs.Left);
						}
						else
						{
							this.mPosition.X -= this.mPosition.X % 16f;
							this.mPosition.X += 16f;
							this.Attach(THCollisionDirs.Right);
						}
						this.mMovingDir = SnailborgMovingDirs.UP;
					}
					else if (this.mMovingDir == SnailborgMovingDirs.Right)
					{
						// Unlike the floor case, the probe is level with the position rather than
						// 1 unit off the surface.
						if (!this.PointPassable(new Vector2(bounds.Right, this.mPosition.Y)))
						{
							this.mVelocity.X = 0f;
							this.mVelocity.Y = SnailborgFlags.SPEED;
							this.mPosition.Y += bounds.Width / 2f - 1f;
							this.mPosition.X -= this.mPosition.X % 16f;
							this.mPosition.X += 16f;
							this.Attach(THCollisionDirs.Right);
							this.mMovingDir = SnailborgMovingDirs.DOWN;
						}
					}
					else if (this.mMovingDir == SnailborgMovingDirs.Left && !this.PointPassable(new Vector2(bounds.Left, this.mPosition.Y)))
					{
						this.mVelocity.X = 0f;
						this.mVelocity.Y = SnailborgFlags.SPEED;
						this.mPosition.Y += bounds.Width / 2f - 1f;
						this.mPosition.X -= this.mPosition.X % 16f;
						this.Attach(THCollisionDirs.Left);
						this.mMovingDir = SnailborgMovingDirs.DOWN;
					}
				}
				else if (this.mAttachedDir == THCollisionDirs.Right)
				{
					// This mirrors the left-wall logic: overhanging space wraps onto a top or
					// bottom face, and a blocking tile turns it onto a floor or ceiling, heading
					// left.
					if (this.PointPassable(new Vector2(this.mPosition.X + 1f, bounds.Top)) && this.PointPassable(new Vector2(this.mPosition.X + 1f, bounds.Bottom)))
					{
						this.mVelocity.X = SnailborgFlags.SPEED;
						this.mVelocity.Y = 0f;
						this.mPosition.X -= bounds.Width / 2f - 1f;
						if (this.mMovingDir == SnailborgMovingDirs.DOWN)
						{
							this.mPosition.Y -= this.mPosition.Y % 16f;
							this.Attach(THCollisionDirs.Top);
						}
						else
						{
							this.mPosition.Y -= this.mPosition.Y % 16f;
							this.mPosition.Y += 16f;
							this.Attach(THCollisionDirs.Bottom);
						}
						this.mMovingDir = SnailborgMovingDirs.Right;
					}
					else if (this.mMovingDir == SnailborgMovingDirs.DOWN)
					{
						if (!this.PointPassable(new Vector2(this.mPosition.X - 1f, bounds.Bottom)))
						{
							this.mVelocity.X = -SnailborgFlags.SPEED;
							this.mVelocity.Y = 0f;
							this.mPosition.X -= bounds.Width / 2f - 1f;
							this.mPosition.Y -= this.mPosition.Y % 16f;
							this.mPosition.Y += 16f;
							this.Attach(THCollisionDirs.Bottom);
							this.mMovingDir = SnailborgMovingDirs.Left;
						}
					}
					else if (this.mMovingDir == SnailborgMovingDirs.UP && !this.PointPassable(new Vector2(this.mPosition.X - 1f, bounds.Top)))
					{
						this.mVelocity.X = -SnailborgFlags.SPEED;
						this.mVelocity.Y = 0f;
						this.mPosition.X -= bounds.Width / 2f - 1f;
						this.mPosition.Y -= this.mPosition.Y % 16f;
						this.Attach(THCollisionDirs.Top);
						this.mMovingDir = SnailborgMovingDirs.Left;
					}
				}
			}
			// The base update runs after crawling, even when the crawler is dead, paused or
			// stunned.
			base.UpdateInternal(elapsedFrames);
		}
	}
}
