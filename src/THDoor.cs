/*
 * A door game object built from a map object. The constructor reads destination overrides and
 * visibility from map properties, picks an orientation from the shape of the bounds, and places
 * two mirrored sprites at the door's ends. Rooms are attached afterwards through AddRoom, which
 * files each room as the left/top or the right/bottom side. EnteredDoor decides whether a
 * character has pushed far enough through the door to count as crossing it, and which room lies
 * ahead. EnterDoor then queues either an area transition, when a destination area is set, or a
 * room transition as a UI state.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
	class THDoor : THGameObject
	{
		protected THMapObject mMapObject;
		protected THDoorOrientation mOrientation;
		protected THCollidable mDoorBounds;
        protected THSprite mLeftSprite;
        protected THSprite mRightSprite;
		protected string mLeftTopRoomName;
		protected string mRightBottomRoomName;
        protected THRoom mLeftTopRoom;
        protected THRoom mRightBottomRoom;
        /// <summary>
        /// These defaults are replaced in the constructor by whatever GetProperty returns for the
        /// matching map properties.
        /// </summary>
        protected string mDestinationAreaOverride = "";
        protected string mDestinationDoorOverride = "";
        protected string mDestinationRoomOverride = "";   
        /// <summary>
        /// Set only in the constructor, so later calls to the destination setters never change it.
        /// </summary>
        protected bool mIsAreaEntrance = false;
        protected bool mIsVisible = true;

        /// <summary>
        /// The base game object is positioned at the map object's top-left pixel coordinate.
        /// </summary>
        public THDoor(THMapObject mapObject, ContentManager content, THSpriteData spriteData, Texture2D spriteTexture) 
            : base(new Vector2(mapObject.mObjectData.mXPixels, mapObject.mObjectData.mYPixels))
        {
            mMapObject = mapObject;
            string animation = mapObject.GetProperty("Animation");

            mDestinationAreaOverride = mapObject.GetProperty("DestinationArea");
            mDestinationRoomOverride = mapObject.GetProperty("DestinationRoom");
            mDestinationDoorOverride = mapObject.GetProperty("DestinationDoor");
            // Only a destination area marks the door as an area entrance; a room or door override
            // on its own does not.
            if (!String.IsNullOrEmpty(mDestinationAreaOverride))
            {
                mIsAreaEntrance = true;
            }         

            // These full map rectangle bounds serve both as the collision shape and as the basis
            // for choosing the orientation.
            RectangleF bounds = new RectangleF(mapObject.mObjectData.mXPixels, mapObject.mObjectData.mYPixels, mapObject.mObjectData.mWidthPixels, mapObject.mObjectData.mHeightPixels);
            mDoorBounds = new THCollidable(bounds);

            mRightSprite = new THSprite(spriteData, spriteTexture);
            mLeftSprite = new THSprite(spriteData, spriteTexture);
            // Flipping only the left sprite makes the two end pieces mirror each other.
            mLeftSprite.SetFlip(SpriteEffects.FlipHorizontally);

            mRightSprite.PlayAnimation(animation, true);
            mLeftSprite.PlayAnimation(animation, true);

            // The Visible property is optional, and the door stays visible without it; bool.Parse
            // accepts "true" or "false" in any case and throws on any other text.
            string visible = mapObject.GetProperty("Visible");
            if (!String.IsNullOrEmpty(visible))
            {
                mIsVisible = bool.Parse(visible);
                mRightSprite.SetVisible(mIsVisible);
                mLeftSprite.SetVisible(mIsVisible);
            }

            Vector2 location = bounds.Location;
            // A door wider than it is tall is horizontal, and a square one counts as vertical. For
            // example, 64x16 is horizontal while 16x16 is vertical.
            if (bounds.Width > bounds.Height)
			{
				mOrientation = THDoorOrientation.HORIZONTAL;
                // Each sprite sits one frame width in from its own edge. With Left 100, Right 164
                // and frame width 8, the left sprite goes to X 108 and the right sprite to X 156.
                location.X = bounds.Left + mLeftSprite.GetCurrentFrame().mWidth;
                location.Y = bounds.Top;
				mLeftSprite.SetPosition(location);
                location.X = bounds.Right - mRightSprite.GetCurrentFrame().mWidth;
                mRightSprite.SetPosition(location);
            }
			else
			{
				mOrientation = THDoorOrientation.VERTICAL;
                // Both sprites are turned 270 degrees, so the frame width runs vertically. With
                // Top 200, Bottom 264 and width 8, the left sprite sits at Y 256 and the right
                // sprite at Y 208.
                mRightSprite.SetAngle(MathHelper.ToRadians(270));
                mLeftSprite.SetAngle(MathHelper.ToRadians(270));
                location.X = bounds.Left;
                location.Y = bounds.Bottom - mLeftSprite.GetCurrentFrame().mWidth;
                mLeftSprite.SetPosition(location);
                location.X = bounds.Left;
                location.Y = bounds.Top + mRightSprite.GetCurrentFrame().mWidth;
                mRightSprite.SetPosition(location);
            }
        }

        public bool GetVisible()
        {
            return mIsVisible;
        }

        public THCollidable GetDoorBounds()
		{
			return mDoorBounds;
		}

		public THMapObject GetMapObject()
		{
			return mMapObject;
		}

		/// <summary>
		/// Only the sprites change here; mIsVisible keeps the map value, so GetVisible can disagree
		/// after this call.
		/// </summary>
		internal void SetVisible(bool onoff)
		{
			mLeftSprite.SetVisible(onoff);
			mRightSprite.SetVisible(onoff);
		}

		/// <summary>
		/// A horizontal door compares the room's left edge with its own left edge, and a vertical
		/// door compares top edges. A room starting before the door goes to the left/top side, and
		/// any other room goes to right/bottom. A later room on the same side replaces the earlier
		/// one.
		/// </summary>
		public virtual void AddRoom(THRoom room)
		{
			if (mOrientation == THDoorOrientation.HORIZONTAL)
			{
				if (room.GetPixelBounds().Left < mDoorBounds.GetLeft())
				{
					mLeftTopRoomName = room.GetName();
					mLeftTopRoom = room;
				}
				else
				{
					mRightBottomRoomName = room.GetName();
					mRightBottomRoom = room;
				}
			}
			else
			{
				if (room.GetPixelBounds().Top < mDoorBounds.GetTop())
				{
					mLeftTopRoomName = room.GetName();
					mLeftTopRoom = room;
				}
				else
				{
					mRightBottomRoomName = room.GetName();
					mRightBottomRoom = room;
				}
			}
		}

		public override THCollidable GetWorldCollisionBounds()
		{
			return mDoorBounds;
		}

		public THDoorOrientation GetOrientation()
		{
			return mOrientation;
		}

		public string GetName()
		{
			return mMapObject.mName;
		}

		public string GetLeftTopRoomName()
		{
			return mLeftTopRoomName;
		}

		public string GetRightBottomRoomName()
		{
			return mRightBottomRoomName;
		}
        public THRoom GetLeftTopRoom()
        {
            return mLeftTopRoom;
        }

        public THRoom GetRightBottomRoom()
        {
            return mRightBottomRoom;
        }

        /// <summary>
        /// Returns the midpoint of the left edge for a horizontal door, or of the top edge for a
        /// vertical one.
        /// </summary>
        public Vector2 GetLeftTopCoord()
        {
            RectangleF bounds = GetWorldCollisionBounds().CreateBoundingRect();
            if (mOrientation == THDoorOrientation.HORIZONTAL)
            {
                return new Vector2(bounds.Left, bounds.Center.Y);
            }
            else
            {
                return new Vector2(bounds.Center.X, bounds.Top);
            }
        }

        public Vector2 GetRightBottomCoord()
        {
            RectangleF bounds = GetWorldCollisionBounds().CreateBoundingRect();
            if (mOrientation == THDoorOrientation.HORIZONTAL)
            {
                return new Vector2(bounds.Right, bounds.Center.Y);
            }
            else
            {
                return new Vector2(bounds.Center.X, bounds.Bottom);
            }
        }

        public string GetDestinationAreaOverride()
        {
            return mDestinationAreaOverride;
        }

        /// <summary>
        /// The value is also written back into the map object's DestinationRoom property, so
        /// anything that reads the map object sees it.
        /// </summary>
        internal void SetDestinationRoomOverride(string room)
        {
            mDestinationRoomOverride = room;
            mMapObject.SetProperty("DestinationRoom", room);
        }

        internal void SetDestinationDoorOverride(string door)
        {            
            mDestinationDoorOverride = door;
            mMapObject.SetProperty("DestinationDoor", door);
        }

        public bool GetIsAreaEntrance()
        {
            return mIsAreaEntrance;
        }

        

		/// <summary>
		/// This needs collisionBounds to overlap the door and totalBounds to have its leading
		/// corners pass ContainsMore. For a horizontal door, the side is chosen by whether
		/// totalBounds starts left of the door: coming from the left, the right corners are tested
		/// and the destination is the right/bottom room. For a vertical door, the downward case
		/// needs fromAbove as well as a top edge above the door. Every other vertical case tests
		/// the top corners and leads to the left/top room. The source name comes from the current
		/// gameplay room, not from the door's stored rooms.
		/// </summary>
		public bool EnteredDoor(ref RectangleF collisionBounds, ref RectangleF totalBounds, bool fromAbove, out string sourceRoomName, out string destinationRoomName)
		{
			bool success = false;
			sourceRoomName = null;
			destinationRoomName = null;
			THRoom destRoom = null;
			RectangleF bounds = GetWorldCollisionBounds().CreateBoundingRect();
			if (collisionBounds.Intersects(bounds))
			{
				sourceRoomName = THGame.GetGameplay().GetCurrentRoom().GetName();
				if (mOrientation == THDoorOrientation.HORIZONTAL)
				{
					if (totalBounds.Left < bounds.Left)
					{
						if (bounds.ContainsMore(totalBounds.Right, totalBounds.Top) && bounds.ContainsMore(totalBounds.Right, totalBounds.Bottom))
						{
							destinationRoomName = GetRightBottomRoomName();
                            destRoom = GetRightBottomRoom();
							success = true;
						}
					}
					else
					{
						if (bounds.ContainsMore(totalBounds.Left, totalBounds.Top) && bounds.ContainsMore(totalBounds.Left, totalBounds.Bottom))
						{
							destinationRoomName = GetLeftTopRoomName();
                            destRoom = GetLeftTopRoom(); 
							success = true;
						}
					}
				} else
				{
					if (fromAbove && totalBounds.Top < bounds.Top)
					{
						if (bounds.ContainsMore(totalBounds.Left, totalBounds.Bottom) && bounds.ContainsMore(totalBounds.Right, totalBounds.Bottom))
						{
							destinationRoomName = GetRightBottomRoomName();
                            destRoom = GetRightBottomRoom();
                            success = true;
						}
					} else
					{
						if (bounds.ContainsMore(totalBounds.Left, totalBounds.Top) && bounds.ContainsMore(totalBounds.Right, totalBounds.Top))
						{
							destinationRoomName = GetLeftTopRoomName();
                            destRoom = GetLeftTopRoom();
                            success = true;
						}
					}
				}
			}

			if (success)
			{
				// When the hero is the drone, a boss-type destination room blocks entry unless the
				// save records that room's BossName as completed.
				if (THGame.GetGameplay().GetHero() == THGame.GetGameplay().GetDrone() &&
                    destRoom != null && destRoom.GetRoomType() == THRoomType.Boss)
				{
					string bossName = destRoom.GetProperty("BossName");
					if (!THGame.mGame.GetCurrentSave().IsCompleted(bossName))
					{
						success = false;
					}
				}
			}
			return success;
		}

		/// <summary>
		/// This moves the character one step further by velocity times elapsedFrames and retracts
		/// the drill of a THTrace. An area override takes precedence, and then the stored door and
		/// room overrides are used instead of the destinationRoom argument.
		/// </summary>
		public virtual void EnterDoor(THHero character, Vector2 velocity, float elapsedFrames, string sourceRoom, string destinationRoom)
		{
			character.mPosition += velocity * elapsedFrames;
			THTrace trace = character as THTrace;
			if (trace != null)
			{
				trace.RetractDrill();
			}
            if (!String.IsNullOrEmpty(mDestinationAreaOverride))
            {
                THAreaTransition transition = new THAreaTransition(GetName(), sourceRoom, mDestinationDoorOverride, mDestinationRoomOverride, mDestinationAreaOverride, character);
                THGame.mGame.AddUIState(transition);
            }
            else
            {
                THRoomTransition transition = new THRoomTransition(this, GetName(), destinationRoom, character);
                THGame.mGame.AddUIState(transition);
            }
					
		}

		/// <summary>
		/// Sprite animation advances only while the door is not paused.
		/// </summary>
		protected override void UpdateInternal(float elapsedFrames)
		{
			if (!mPaused)
			{	
                mRightSprite.Update(elapsedFrames);
                mLeftSprite.Update(elapsedFrames);
            }
		}

		public override void Draw(SpriteBatch spriteBatch, THCamera camera, Effect effect)
		{
            // Both sprites share one deferred batch with point-clamp sampling, and the right
            // sprite is drawn first.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, effect);
            mRightSprite.Draw(spriteBatch);
            mLeftSprite.Draw(spriteBatch);
			spriteBatch.End();
        }
    }
}
