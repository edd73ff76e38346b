/*
 * Builds a door between two rooms from a map object, detects when a character's bounds pass fully
 * into it, and starts the room or area transition. The constructor reads the map properties, takes
 * the orientation from the rectangle's shape and places two mirrored sprites at its ends. AddRoom
 * must then be called for the room on each side, so that EnteredDoor can pick the room opposite
 * the side the character came from. EnteredDoor only reports an entry. The caller then passes the
 * returned names to EnterDoor, which queues a UI transition state.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	class THDoor : THGameObject
	{
		protected THMapObject mMapObject;
		protected THDoorOrientation mOrientation;
		/// <summary>
		/// Same rectangle as the map object, also returned as the world collision bounds, so
		/// collisions and entry checks both use the map rectangle.
		/// </summary>
		protected THCollidable mDoorBounds;

		protected THSprite mLeftSprite;
		protected THSprite mRightSprite;

		/// <summary>
		/// Filled by AddRoom: the left room for a horizontal door, the top room for a vertical one.
		/// The right/bottom fields mirror this.
		/// </summary>
		protected string mLeftTopRoomName;
		protected string mRightBottomRoomName;
		protected THRoom mLeftTopRoom;
		protected THRoom mRightBottomRoom;

		/// <summary>
		/// Set when the map gives a DestinationArea. EnterDoor then starts an area transition
		/// instead of a room transition.
		/// </summary>
		protected bool mIsAreaEntrance;
		protected string mDestinationAreaOverride = "";
		protected string mDestinationDoorOverride = "";
		protected string mDestinationRoomOverride = "";

		/// <summary>
		/// Taken from the Visible map property. SetVisible changes only the sprites, not this flag.
		/// </summary>
		protected bool mIsVisible = true;

		public THDoor( THMapObject mapObject, ContentManager content, THSpriteData spriteData, Texture2D spriteTexture )
			: base( new Vector2( mapObject.mObjectData.mXPixels, mapObject.mObjectData.mYPixels ) )
		{
			mMapObject = mapObject;
			string animation = mapObject.GetProperty( "Animation" );

			mDestinationAreaOverride = mapObject.GetProperty( "DestinationArea" );
			mDestinationRoomOverride = mapObject.GetProperty( "DestinationRoom" );
			mDestinationDoorOverride = mapObject.GetProperty( "DestinationDoor" );
			if( string.IsNullOrEmpty( mDestinationAreaOverride ) == false )
			{
				mIsAreaEntrance = true;
			}

			RectangleF mapBounds = new RectangleF( mapObject.mObjectData.mXPixels, mapObject.mObjectData.mYPixels, mapObject.mObjectData.mWidthPixels, mapObject.mObjectData.mHeightPixels );
			mDoorBounds = new THCollidable( mapBounds );

			mRightSprite = new THSprite( spriteData, spriteTexture );
			mLeftSprite = new THSprite( spriteData, spriteTexture );

			// Both sprites use one sheet and animation; mirroring the left one makes the pair draw
			// as mirror images.
			mLeftSprite.SetFlip( SpriteEffects.FlipHorizontally );

			mRightSprite.PlayAnimation( animation, true );
			mLeftSprite.PlayAnimation( animation, true );

			string visibleProp = mapObject.GetProperty( "Visible" );
			if( string.IsNullOrEmpty( visibleProp ) == false )
			{
				// bool.Parse accepts only true/false text (in any case) and throws FormatException
				// on other values.
				mIsVisible = bool.Parse( visibleProp );
				mRightSprite.SetVisible( mIsVisible );
				mLeftSprite.SetVisible( mIsVisible );
			}

			Vector2 spritePosition = mapBounds.Location;
			// Wider than tall means horizontal, so a square rectangle counts as vertical.
			// Horizontal example: Left 100, Right 164 and frame width 16 put the left sprite at x
			// 116 and the right sprite at x 148.
			if( mapBounds.Width > mapBounds.Height )
			{
				mOrientation = THDoorOrientation.HORIZONTAL;
				
				spritePosition.X = mapBounds.Left + mLeftSprite.GetCurrentFrame().mWidth;
				spritePosition.Y = mapBounds.Top;
				mLeftSprite.SetPosition( spritePosition );

				spritePosition.X = mapBounds.Right - mRightSprite.GetCurrentFrame().mWidth;
				mRightSprite.SetPosition( spritePosition );
			}
			else
			{
				mOrientation = THDoorOrientation.VERTICAL;

				// Vertical sprites are turned 270 degrees, so the frame width is measured along y:
				// Top 200, Bottom 264 and frame width 16 give the left sprite y 248 and the right
				// sprite y 216.
				mRightSprite.SetAngle( MathHelper.ToRadians( 270 ) );

				mLeftSprite.SetAngle( MathHelper.ToRadians( 270 ) );

				spritePosition.X = mapBounds.Left;
				spritePosition.Y = mapBounds.Bottom - mLeftSprite.GetCurrentFrame().mWidth;
				mLeftSprite.SetPosition( spritePosition );

				spritePosition.X = mapBounds.Left;
				spritePosition.Y = mapBounds.Top + mRightSprite.GetCurrentFrame().mWidth;
				mRightSprite.SetPosition( spritePosition );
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

		internal void SetVisible( bool onoff )
		{
			mLeftSprite.SetVisible( onoff );
			mRightSprite.SetVisible( onoff );
		}

		/// <summary>
		/// The room whose edge lies before the door's left edge (horizontal) or top edge (vertical)
		/// becomes the left/top room; any other room becomes right/bottom. A second room on the
		/// same side replaces the first.
		/// </summary>
		public virtual void AddRoom( THRoom room )
		{
			if( mOrientation == THDoorOrientation.HORIZONTAL )
			{
				if( room.GetPixelBounds().Left < mDoorBounds.GetLeft() )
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
				if( room.GetPixelBounds().Top < mDoorBounds.GetTop() )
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

		public Vector2 GetLeftTopCoord()
		{
			// Midpoint of the door edge facing the left/top room: bounds at x 100, y 50, size
			// 32x16 give (100, 58) when horizontal.
			RectangleF theBounds = GetWorldCollisionBounds().CreateBoundingRect();
			if( mOrientation == THDoorOrientation.HORIZONTAL )
			{
				return new Vector2( theBounds.Left, theBounds.Center.Y );
			}
			return new Vector2( theBounds.Center.X, theBounds.Top );
		}

		public Vector2 GetRightBottomCoord()
		{
			RectangleF theBounds = GetWorldCollisionBounds().CreateBoundingRect();
			if( mOrientation == THDoorOrientation.HORIZONTAL )
			{
				return new Vector2( theBounds.Right, theBounds.Center.Y );
			}
			return new Vector2( theBounds.Center.X, theBounds.Bottom );
		}

		public string GetDestinationAreaOverride()
		{
			return mDestinationAreaOverride;
		}

		/// <summary>
		/// Also writes through to the map object's DestinationRoom property, so later reads of that
		/// property see the new value.
		/// </summary>
		internal void SetDestinationRoomOverride( string room )
		{
			mDestinationRoomOverride = room;
			mMapObject.SetProperty( "DestinationRoom", room );
		}

		internal void SetDestinationDoorOverride( string door )
		{
			mDestinationDoorOverride = door;
			mMapObject.SetProperty( "DestinationDoor", door );
		}

		public bool GetIsAreaEntrance()
		{
			return mIsAreaEntrance;
		}

		/// <summary>
		/// Returns true once the moving body has crossed into the door. collisionBounds only
		/// decides whether to test at all; totalBounds must then have both leading corners passing
		/// doorBounds.ContainsMore. The source room is the gameplay's current room and is set on
		/// any intersection, even when the result is false.
		/// </summary>
		public bool EnteredDoor( ref RectangleF collisionBounds, ref RectangleF totalBounds, bool fromAbove, out string sourceRoomName, out string destinationRoomName )
		{
			bool enteringDoor = false;
			sourceRoomName = null;
			destinationRoomName = null;

			THRoom destinationRoom = null;

			RectangleF doorBounds = GetWorldCollisionBounds().CreateBoundingRect();
			if( collisionBounds.Intersects( doorBounds ) == true )
			{
				sourceRoomName = THGame.GetGameplay().GetCurrentRoom().GetName();

				if( mOrientation == THDoorOrientation.HORIZONTAL )
				{
					// A body starting left of the door is travelling right, so both right-edge
					// corners must be in and the destination is the right/bottom room. Otherwise
					// the body is treated as coming from the right.
					if( totalBounds.Left < doorBounds.Left )
					{
						if( doorBounds.ContainsMore( totalBounds.Right, totalBounds.Top ) == true &&
							doorBounds.ContainsMore( totalBounds.Right, totalBounds.Bottom ) == true )
						{
							destinationRoomName = GetRightBottomRoomName();
							destinationRoom = GetRightBottomRoom();
							enteringDoor = true;
						}
					}
					else if( doorBounds.ContainsMore( totalBounds.Left, totalBounds.Top ) == true &&
							 doorBounds.ContainsMore( totalBounds.Left, totalBounds.Bottom ) == true )
					{
						destinationRoomName = GetLeftTopRoomName();
						destinationRoom = GetLeftTopRoom();
						enteringDoor = true;
					}
				}
				else
				{
					// Downward entry needs the caller's fromAbove flag as well as a top edge above
					// the door. Every other case is treated as upward entry and checked on the top
					// corners.
					if( fromAbove == true && totalBounds.Top < doorBounds.Top )
					{
						if( doorBounds.ContainsMore( totalBounds.Left, totalBounds.Bottom ) == true &&
							doorBounds.ContainsMore( totalBounds.Right, totalBounds.Bottom ) == true )
						{
							destinationRoomName = GetRightBottomRoomName();
							destinationRoom = GetRightBottomRoom();
							enteringDoor = true;
						}
					}
					else if( doorBounds.ContainsMore( totalBounds.Left, totalBounds.Top ) == true &&
							 doorBounds.ContainsMore( totalBounds.Right, totalBounds.Top ) == true )
					{
						destinationRoomName = GetLeftTopRoomName();
						destinationRoom = GetLeftTopRoom();
						enteringDoor = true;
					}
				}
			}

			// A boss room is refused while the hero is the drone and the save has not completed
			// the room's BossName.
			if (enteringDoor && THGame.GetGameplay().GetHero() == THGame.GetGameplay().GetDrone() &&
				destinationRoom != null && destinationRoom.GetRoomType() == THRoomType.Boss)
			{
				string bossName = destinationRoom.GetProperty("BossName");
				if (!THGame.mGame.GetCurrentSave().IsCompleted(bossName))
				{
					enteringDoor = false;
				}
			}

			return enteringDoor;
		}

		/// <summary>
		/// Moves the character one step by velocity times elapsed frames before the transition
		/// starts, and pulls a THTrace's drill back in.
		/// </summary>
		public virtual void EnterDoor( THHero character, Vector2 velocity, float elapsedFrames, string sourceRoom, string destinationRoom )
		{
			character.mPosition += velocity * elapsedFrames;
			THTrace trace = character as THTrace;
			if( trace != null )
			{
				trace.RetractDrill();
			}

			// Area entrances ignore destinationRoom and pass the door, room and area overrides
			// instead. Other doors hand themselves to a room transition.
			if( string.IsNullOrEmpty( mDestinationAreaOverride ) == false )
			{
				THAreaTransition transition = new THAreaTransition( GetName(), sourceRoom, mDestinationDoorOverride, mDestinationRoomOverride, mDestinationAreaOverride, character );
				THGame.mGame.AddUIState( transition );
			}
			else
			{
				THRoomTransition transition = new THRoomTransition( this, GetName(), destinationRoom, character );
				THGame.mGame.AddUIState( transition );
			}
		}

		protected override void UpdateInternal( float elapsedFrames )
		{
			if( mPaused == false )
			{
				mRightSprite.Update( elapsedFrames );
			
				mLeftSprite.Update( elapsedFrames );
			}
		}

		public override void Draw( SpriteBatch spriteBatch, THCamera camera, Effect effect )
		{
			// Each door opens and closes its own batch, with point-clamped sampling and the passed
			// effect.
			spriteBatch.Begin( SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, effect );
			mRightSprite.Draw( spriteBatch );
			mLeftSprite.Draw( spriteBatch );
			spriteBatch.End();
		}
	}
}
