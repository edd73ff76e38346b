/*
 * Draws an automap of rooms on a 5-by-5-pixel cell grid, together with walls, doors, reminder
 * markers, entrance arrows and a blinking player location marker. SetAutoMap sizes mBounds from
 * the map's screen counts, and Update turns the map's current cell into a pixel offset inside
 * those bounds. CustomDraw runs two sprite batches: DrawAutoMap paints the border, rooms,
 * reminders, doors and entrances with normal blending, then the location sprite is added with
 * additive blending, but only for the save's current map. Rooms, reminders and doors outside
 * mScissorRect are skipped; entrance arrows are not checked against it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace WelveRex
{
    class THMapUI : THUIComponent
    {
        ////////////////////////////////////////
        //  Private Members
        ///////////////////////////////////////
        ContentManager mContent;
        /// <summary>
        /// Arrow textures drawn just outside entrance cells, chosen by which wall the entrance is
        /// on.
        /// </summary>
        Texture2D mEntranceArrowRight;
        Texture2D mEntranceArrowLeft;
        Texture2D mEntranceArrowUp;
        Texture2D mEntranceArrowDown;

        /// <summary>
        /// Reminder icons, indexed by each reminder's position in the map's reminder list.
        /// </summary>
        Texture2D[] mReminders;


        THAutoMapData mAutoMap;

        THSprite mLocationSprite;
        /// <summary>
        /// Player marker offset in pixels from the map's top-left corner, computed in Update.
        /// </summary>
        Vector2 mRelativePlayerLocation;

        /// <summary>
        /// Only rooms, reminders and doors overlapping this screen rectangle are drawn.
        /// </summary>
        RectangleF mScissorRect;

        /// <summary>
        /// Every map cell covers 5 by 5 pixels; all positions below are cell coordinates times
        /// these sizes.
        /// </summary>
        const float CELL_WIDTH = 5;
        const float CELL_HEIGHT = 5;

        static Color DOOR_COLOR = new Color(255, 192, 255);
        static Color WALL_COLOR = new Color(255, 96, 255);
        static Color MAP_BACKGROUND_COLOR = new Color(16, 16, 16);

        static Color GENERIC_CELL_COLOR = new Color(128, 0, 128);
        static Color SAVE_ROOM_COLOR = new Color(0, 144, 144);
        static Color BOSS_ROOM_COLOR = new Color(144, 0, 0);
        static Color RUSALKA_ROOM_COLOR = new Color(96, 96, 160);
        static Color REMINDER_COLOR = new Color(255, 255, 0);

        /// <summary>
        /// Scales the cell color for its interior, making it brighter than the 1-pixel edge left
        /// along the cell's right and bottom.
        /// </summary>
        const float CELL_INTERIOR_DARKEN_VAL = 1.2f;

        ////////////////////////////////////////
        //  Constructors
        ///////////////////////////////////////

        public THMapUI(ContentManager content, Vector2 position) : base(position)
        {
            mContent = content;
            mEntranceArrowRight = content.Load<Texture2D>("Art/Textures/UI/Map/EntranceArrowRight");
            mEntranceArrowLeft = content.Load<Texture2D>("Art/Textures/UI/Map/EntranceArrowLeft");
            mEntranceArrowUp = content.Load<Texture2D>("Art/Textures/UI/Map/EntranceArrowUp");
            mEntranceArrowDown = content.Load<Texture2D>("Art/Textures/UI/Map/EntranceArrowDown");
            // The large default rectangle lets any position inside it pass the culling tests until
            // SetScissorRect narrows it.
            mScissorRect = new RectangleF(0, 0, 10000, 10000);

            THSaveData save = THGame.mGame.GetCurrentSave();
            SetAutoMap(save.GetCurrentAutoMap());

            mLocationSprite = new THSprite(THGame.mGame.GetUISpriteSheet().mSpriteData, THGame.mGame.GetUISpriteTexture());
            mLocationSprite.PlayAnimation("LocationSprite", true);
            // Placeholder marker position until the first Update computes the real one.
            mRelativePlayerLocation = mBounds.Center;


            // Two reminder icons are loaded, reusing the first two quick-select badge textures.
            mReminders = new Texture2D[2];
            for (int i = 0; i < 2; ++i)
            {
                mReminders[i] = content.Load<Texture2D>("Art/Textures/UI/Input/QuickSelect" + (i + 1));
            }
        }

        public void SetScissorRect(RectangleF scissorRect)
        {
            mScissorRect = scissorRect;
        }
        public Vector2 Get_Relative_Player_Location()
        {
            return mRelativePlayerLocation;
        }

        ////////////////////////////////////////
        //  Getters/Setters
        ///////////////////////////////////////

        //  We kind of need to switch out AutoMaps
        internal void SetAutoMap(THAutoMapData autoMap)
        {
            // Bounds are recalculated only when a different map object is given, e.g. 20 by 12
            // screens give a 100 by 60 pixel map.
            if (mAutoMap != autoMap)
            {
                mAutoMap = autoMap;
                mBounds.Width = mAutoMap.mWidthScreens * CELL_WIDTH;
                mBounds.Height = mAutoMap.mHeightScreens * CELL_HEIGHT;
            }
        }


        ////////////////////////////////////////
        //  Update
        ///////////////////////////////////////


        public override void Update(float elapsedFrames)
        {
            base.Update(elapsedFrames);
            Vector2 position = mBounds.Location;
            if (mParent != null)
            {
                position += mParent.GetBounds().Location;
            }
            // The current cell comes from the map, not from the player's world position.
            Point location = mAutoMap.GetCurrentLocation();
            Vector2 locationf = new Vector2(location.X, location.Y);

            // Multiplying by the cell size and adding 2 points at a cell's middle pixel, e.g. cell
            // (3, 1) becomes (17, 7).
            locationf.X *= CELL_WIDTH;
            locationf.X += 2;
            locationf.Y *= CELL_HEIGHT;
            locationf.Y += 2;

            // Truncated to whole pixels so the point-sampled marker stays on pixel boundaries.
            mRelativePlayerLocation = new Vector2((int)locationf.X, (int)locationf.Y);

            mLocationSprite.Update(elapsedFrames);
        }

        ////////////////////////////////////////
        //  Draw
        ///////////////////////////////////////


        public override bool UsesCustomDraw()
        {
            return true;
        }

        public override void CustomDraw(SpriteBatch spriteBatch, RasterizerState rasterizerState)
        {
            // Hidden components and rooms flagged to hide the map draw nothing, not even the
            // border.
            if (!mVisible)
            {
                return;
            }

            THRoom room = THGame.GetGameplay().GetCurrentRoom();
            if (room.GetHideMap())
            {
                return;
            }

            Effect effect = THGame.mGame.GetUIEffect();
            effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];

            Vector2 parent_location = Vector2.Zero;
            if (mParent != null)
            {
                parent_location = mParent.GetBounds().Location;
            }
            Vector2 position = parent_location + mBounds.Location;


            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, rasterizerState, effect);
            //  Map border
            bool drawBorder = true;
            // The border is dropped only when this is the save's current map and the current
            // room's area map is a secret area; other maps keep their border.
            THAutoMapData currentMap = THGame.mGame.GetCurrentSave().GetCurrentAutoMap();
            if (currentMap == mAutoMap)
            {
                if (room.GetAreaMap().GetIsSecretArea() == true)
                {
                    drawBorder = false;
                }
            }
            // The map is drawn first so the marker drawn next sits on top of it.
            DrawAutoMap(spriteBatch, rasterizerState, parent_location, position, drawBorder);

            spriteBatch.End();

            //  Evaluate relative position of location sprite
            if (currentMap == mAutoMap)
            {
                // The marker appears only on the save's current map, in its own additive batch
                // because a sprite batch uses a single blend state.
                Vector2 locationPosition = mRelativePlayerLocation + position;
                mLocationSprite.SetPosition(locationPosition);

                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.PointClamp, DepthStencilState.None, rasterizerState, effect);
                mLocationSprite.Draw(spriteBatch);
                spriteBatch.End();
            }
        }

        internal void DrawAutoMap(SpriteBatch spriteBatch, RasterizerState rasterizerState, Vector2 parentLocation, Vector2 position, bool drawBorder)
        {
            // Every filled shape is the blank texture stretched and tinted.
            Texture2D texture = THGame.mGraphics.GetBlankTexture();

            //  Draw border first
            RectangleF map_border = mBounds;
            // mBounds already includes the map's own location, so adding only the parent's
            // location yields the same screen origin as position.
            map_border.Offset(parentLocation);
            // Extends the frame by four cells on each side, e.g. a 100 by 60 map gives a 140 by
            // 100 frame.
            map_border.Inflate(4 * CELL_WIDTH, 4 * CELL_HEIGHT);
            // With a border, the background color fills the frame and shrinking by one pixel
            // leaves a 1-pixel ring of it around the black fill; without one, black covers the
            // whole frame.
            if (drawBorder)
            {
                spriteBatch.Draw(texture, map_border, MAP_BACKGROUND_COLOR);
                map_border.Inflate(-1, -1);
            }
            spriteBatch.Draw(texture, map_border, Color.Black);



            // Whole rooms are culled by their pixel rectangle before their cells are visited one
            // by one.
            foreach (THAutoMapRoom room in mAutoMap.GetRooms())
            {
                Rectangle room_bounds = room.GetBounds();
                RectangleF final_bounds = new RectangleF(position.X + (room_bounds.X * CELL_WIDTH),
                                                        position.Y + (room_bounds.Y * CELL_HEIGHT),
                                                        room_bounds.Width * CELL_WIDTH, room_bounds.Height * CELL_HEIGHT);
                if (mScissorRect.Intersects(final_bounds))
                {
                    for (int y = room_bounds.Top; y < room_bounds.Bottom; y++)
                    {
                        for (int x = room_bounds.Left; x < room_bounds.Right; x++)
                        {
                            Vector2 cell_pos = position + new Vector2(x * CELL_WIDTH, y * CELL_HEIGHT);

                            // Only cells with a room type are painted and walled, so empty cells
                            // within a room's bounds stay black.
                            THRoomType data = mAutoMap.GetDataAtCell(x, y);
                            if (data != THRoomType.None)
                            {
                                Color cell_color = Color.Black;
                                // Final boss rooms share the boss color; every type not listed
                                // here gets the generic color.
                                switch (data)
                                {
                                    case THRoomType.Save:
                                        cell_color = SAVE_ROOM_COLOR;
                                        break;
                                    case THRoomType.Boss:
                                        cell_color = BOSS_ROOM_COLOR;
                                        break;
                                    case THRoomType.Rusalka:
                                        cell_color = RUSALKA_ROOM_COLOR;
                                        break;
                                    case THRoomType.FinalBoss:
                                        cell_color = BOSS_ROOM_COLOR;
                                        break;
                                    default:
                                        cell_color = GENERIC_CELL_COLOR;
                                        break;
                                }

                                // Fills the full cell in its base color, then covers the top-left
                                // 4 by 4 pixels with the brighter interior.
                                RectangleF dst_rect = new RectangleF(cell_pos.X, cell_pos.Y, CELL_WIDTH, CELL_HEIGHT);
                                spriteBatch.Draw(texture, dst_rect, cell_color);
                                dst_rect.Width -= 1;
                                dst_rect.Height -= 1;
                                // Scaling multiplies alpha too, so alpha is set back to fully
                                // opaque afterward; generic cells come out at roughly (153, 0,
                                // 153).
                                Color interior_color = cell_color * CELL_INTERIOR_DARKEN_VAL;
                                interior_color.A = 255;
                                spriteBatch.Draw(texture, dst_rect, interior_color);

                                // Walls are drawn only on cells along the room's bounding edges:
                                // the left wall one pixel outside the cell, the right wall on its
                                // last column.
                                if (x == room_bounds.Left)
                                {
                                    spriteBatch.Draw(texture, new RectangleF(cell_pos.X - 1, cell_pos.Y, 1, CELL_HEIGHT), WALL_COLOR);
                                }
                                if (x == (room_bounds.Right - 1))
                                {
                                    spriteBatch.Draw(texture, new RectangleF(cell_pos.X + CELL_WIDTH - 1, cell_pos.Y, 1, CELL_HEIGHT), WALL_COLOR);
                                }
                                if (y == (room_bounds.Top))
                                {
                                    // The top-left cell's top wall extends one pixel left so it
                                    // meets the left wall at the corner.
                                    if (x == (room_bounds.Left))
                                    {
                                        spriteBatch.Draw(texture, new RectangleF(cell_pos.X - 1, cell_pos.Y - 1, CELL_WIDTH + 1, 1), WALL_COLOR);
                                    }
                                    else
                                    {
                                        spriteBatch.Draw(texture, new RectangleF(cell_pos.X, cell_pos.Y - 1, CELL_WIDTH, 1), WALL_COLOR);
                                    }
                                }
                                // The bottom wall overwrites the cell's last row.
                                if (y == (room_bounds.Bottom - 1))
                                {
                                    spriteBatch.Draw(texture, new RectangleF(cell_pos.X, cell_pos.Y + CELL_HEIGHT - 1, CELL_WIDTH, 1), WALL_COLOR);
                                }
                            }
                        }
                    }
                }
            }

            List<Point> reminders = mAutoMap.GetReminders();
            // Reminder slots holding (-1, -1) are unset and skipped.
            Point invalid_reminder = new Point(-1, -1);
            for (int index = 0; index < reminders.Count; ++index)
            {
                Point reminder = reminders[index];
                if (reminder != invalid_reminder)
                {
                    Vector2 cell_pos = position + new Vector2(reminder.X * CELL_WIDTH, reminder.Y * CELL_HEIGHT);
                    // A reminder is drawn only when its cell's top-left corner lies inside the
                    // scissor rectangle, tinted yellow.
                    if (mScissorRect.Contains(cell_pos))
                    {
                        spriteBatch.Draw(mReminders[index], cell_pos, REMINDER_COLOR);
                    }
                }
            }

            List<THAutoMapDoor> doors = mAutoMap.GetDoors();
            foreach (THAutoMapDoor door in doors)
            {
                // Each door is a 2-pixel mark centered on one side of its cell, at cell offset 1
                // to 2.
                RectangleF dst_rect = new RectangleF(0, 0, 1, 1);
                dst_rect.Location = position + new Vector2(door.mX * CELL_WIDTH, door.mY * CELL_HEIGHT);
                // Right and bottom marks sit on the cell's last column or row, on top of its wall.
                if (door.mWall == THCollisionDirs.Right)
                {
                    dst_rect.X += CELL_WIDTH - 1;
                    dst_rect.Y += 1;
                    dst_rect.Width = 1;
                    dst_rect.Height = 2;
                }
                else if (door.mWall == THCollisionDirs.Bottom)
                {
                    dst_rect.X += 1;
                    dst_rect.Y += CELL_HEIGHT - 1;
                    dst_rect.Width = 2;
                    dst_rect.Height = 1;
                }
                else if (door.mWall == THCollisionDirs.Left)
                {
                    // Left and top marks sit one pixel outside the cell, on the wall line drawn
                    // there.
                    dst_rect.X -= 1;
                    dst_rect.Y += 1;
                    dst_rect.Width = 1;
                    dst_rect.Height = 2;
                }
                else
                {
                    // Any wall value other than right, bottom or left gets the top mark.
                    dst_rect.X += 1;
                    dst_rect.Y -= 1;
                    dst_rect.Width = 2;
                    dst_rect.Height = 1;
                }
                // Doors are culled individually, so a door stays visible even when its room was
                // culled.
                if (mScissorRect.Intersects(dst_rect))
                {
                    spriteBatch.Draw(texture, dst_rect, DOOR_COLOR);
                }
            }

            // Entrance arrows point outward, drawn just beyond the cell's edge.
            List<THAutoMapDoor> entrances = mAutoMap.GetEntrances();
            foreach (THAutoMapDoor door in entrances)
            {
                Vector2 cell_position = position + new Vector2(door.mX * CELL_WIDTH, door.mY * CELL_HEIGHT);
                if (door.mWall == THCollisionDirs.Right)
                {
                    // Right and bottom arrows start 6 pixels in, one past the 5-pixel cell; left
                    // and up arrows start 8 pixels before it.
                    cell_position.X += 6;
                    cell_position.Y -= 1;
                    spriteBatch.Draw(mEntranceArrowRight, cell_position, Color.White);
                }
                else if (door.mWall == THCollisionDirs.Bottom)
                {
                    cell_position.X -= 1;
                    cell_position.Y += 6;
                    spriteBatch.Draw(mEntranceArrowDown, cell_position, Color.White);
                }
                else if (door.mWall == THCollisionDirs.Left)
                {
                    cell_position.X -= 8;
                    cell_position.Y -= 1;
                    spriteBatch.Draw(mEntranceArrowLeft, cell_position, Color.White);
                }
                else if (door.mWall == THCollisionDirs.Top)
                {
                    // No arrow is drawn for a wall value other than the four directions handled
                    // here.
                    cell_position.X -= 1;
                    cell_position.Y -= 8;
                    spriteBatch.Draw(mEntranceArrowUp, cell_position, Color.White);
                }
            }
        }
    }
}
