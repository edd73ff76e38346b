/*
 * Draws the automap as a grid of 5-pixel cells, one per screen, with a framed background, coloured
 * room cells with wall edges, reminder markers, door gaps, entrance arrows and a marker at the
 * player's cell. SetAutoMap sizes the component's bounds from the map's dimensions in screens.
 * Update converts the map's current cell into a pixel offset inside those bounds. CustomDraw
 * places everything at the parent's location plus the component's own location. Rooms, reminders
 * and doors are culled against a scissor rectangle that callers can replace. The player marker is
 * drawn only when this map is the save's current map.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex {

    internal class THMapUI : THUIComponent {
        private const float CELL_WIDTH = 5.0f;
        private const float CELL_HEIGHT = 5.0f;
        /// <summary>
        /// Factor applied to a cell's colour for the inner part of the cell. It brightens values
        /// below 255 and leaves a one-pixel base-colour edge at the right and bottom.
        /// </summary>
        private const float CELL_INTERIOR_DARKEN_VAL = 1.2f;

        private static Color DOOR_COLOR = new Color(255, 192, 255);
        private static Color WALL_COLOR = new Color(255, 096, 255);
        private static Color MAP_BACKGROUND_COLOR = new Color(16, 16, 16);

        private static Color GENERIC_CELL_COLOR = new Color(128, 000, 128);
        private static Color SAVE_ROOM_COLOR = new Color(000, 144, 144);
        private static Color BOSS_ROOM_COLOR = new Color(144, 000, 000);
        private static Color RUSALKA_ROOM_COLOR = new Color(96, 96, 160);

        private static Color REMINDER_COLOR = new Color(255, 255, 0);

        private ContentManager mContent;
        private Texture2D mEntranceArrowRight;
        private Texture2D mEntranceArrowLeft;
        private Texture2D mEntranceArrowUp;
        private Texture2D mEntranceArrowDown;
        /// <summary>
        /// Two textures, indexed by reminder slot, taken from the first two quick-select badges.
        /// </summary>
        private Texture2D[] mReminders;
        private THAutoMapData mAutoMap;
        private THSprite mLocationSprite;
        /// <summary>
        /// Pixel offset from the map's top-left corner to the centre of the player's cell,
        /// refreshed by Update.
        /// </summary>
        private Vector2 mRelativePlayerLocation;
        /// <summary>
        /// Used only for culling drawn pieces, not as a hardware scissor. The default 10000 by
        /// 10000 rectangle at the origin lets nearly everything through.
        /// </summary>
        private RectangleF mScissorRect;

        public THMapUI(ContentManager content, Vector2 position) : base(position) {
            mContent = content;

            mEntranceArrowRight = content.Load<Texture2D>("Art/Textures/UI/Map/EntranceArrowRight");
            mEntranceArrowLeft = content.Load<Texture2D>("Art/Textures/UI/Map/EntranceArrowLeft");
            mEntranceArrowUp = content.Load<Texture2D>("Art/Textures/UI/Map/EntranceArrowUp");
            mEntranceArrowDown = content.Load<Texture2D>("Art/Textures/UI/Map/EntranceArrowDown");

            mScissorRect = new RectangleF(0, 0, 10000.0f, 10000.0f);

            THSaveData gameData = THGame.mGame.GetCurrentSave();
            SetAutoMap(gameData.GetCurrentAutoMap());

            mLocationSprite = new THSprite(THGame.mGame.GetUISpriteSheet().mSpriteData, THGame.mGame.GetUISpriteTexture());
            mLocationSprite.PlayAnimation("LocationSprite", true);

            // Until the first Update, the marker offset is the centre of the bounds.
            mRelativePlayerLocation = mBounds.Center;

            mReminders = new Texture2D[2];
            for(int i = 0; i < 2; i++) {
                mReminders[i] = content.Load<Texture2D>("Art/Textures/UI/Input/QuickSelect" + (i+1));
            }
        }

        public void SetScissorRect(RectangleF scissorRect) {
            mScissorRect = scissorRect;
        }

        public Vector2 Get_Relative_Player_Location() {
            return mRelativePlayerLocation;
        }

        /// <summary>
        /// Bounds are resized only when a different map object is passed; the bounds location is
        /// left unchanged.
        /// </summary>
        internal void SetAutoMap(THAutoMapData autoMap) {
            if(mAutoMap != autoMap) {
                mAutoMap = autoMap;
                mBounds.Width = mAutoMap.mWidthScreens * CELL_WIDTH;
                mBounds.Height = mAutoMap.mHeightScreens * CELL_HEIGHT;
            }
        }

        public override void Update(float elapsedFrames) {
            base.Update(elapsedFrames);
            var position = mBounds.Location;
            if(mParent != null) {
                position += mParent.GetBounds().Location;
            }
            Point location = mAutoMap.GetCurrentLocation();

            // Integer truncation makes the half cell 2 pixels. Example: cell (3, 4) gives an
            // offset of (17, 22).
            var halfWidth = (int)(CELL_WIDTH / 2.0f);
            var halfHeight = (int)(CELL_HEIGHT / 2.0f);

            var center = new Vector2(location.X, location.Y);
            center.X = (center.X * CELL_WIDTH);
            center.X = (center.X + halfWidth);
            center.Y = (center.Y * CELL_HEIGHT);
            center.Y = (center.Y + halfHeight);

            mRelativePlayerLocation = new Vector2(
                (int)center.X,
                (int)center.Y
            );

            mLocationSprite.Update(elapsedFrames);
        }

        public override bool UsesCustomDraw() {
            return true;
        }

        /// <summary>
        /// Cells are drawn in one batch. The location sprite gets a second, additive batch drawn on
        /// top, only for the current map.
        /// </summary>
        public override void CustomDraw(SpriteBatch spriteBatch, RasterizerState rasterizerState) {
            if(!mVisible) {
                return;
            }

            THRoom room = THGame.GetGameplay().GetCurrentRoom();
            if(room.GetHideMap()) return;
            
            Effect effect = THGame.mGame.GetUIEffect();
            effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];
            Vector2 parentBounds = Vector2.Zero;
            if(mParent != null) {
                parentBounds = mParent.GetBounds().Location;
            }
            
            Vector2 position = parentBounds + mBounds.Location;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, rasterizerState, effect);
            bool drawBorder = true;
            // A secret area on the current map drops the outer background frame, so only the black
            // fill is drawn.
            if(THGame.mGame.GetCurrentSave().GetCurrentAutoMap() == mAutoMap) {
                THAreaMap areaMap = room.GetAreaMap();
                if(areaMap.GetIsSecretArea()) {
                    drawBorder = false;
                }
            }
            DrawAutoMap(spriteBatch, rasterizerState, parentBounds, position, drawBorder);
            spriteBatch.End();

            if(THGame.mGame.GetCurrentSave().GetCurrentAutoMap() == mAutoMap) {
                Vector2 locPos = mRelativePlayerLocation + position;
                mLocationSprite.SetPosition(locPos);
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.PointClamp, DepthStencilState.None, rasterizerState, effect);
                mLocationSprite.Draw(spriteBatch);
                spriteBatch.End();
            }
        }

        /// <summary>
        /// Drawing order matters. Background and cells come first, then walls over cell edges, then
        /// reminders, doors and entrance arrows on top.
        /// </summary>
        internal void DrawAutoMap(SpriteBatch spriteBatch, RasterizerState rasterizerState, Vector2 parentLocation, Vector2 position, bool drawBorder) {
            Texture2D blank = THGame.mGraphics.GetBlankTexture();

            RectangleF borderRect = mBounds;
            borderRect.Offset(parentLocation);
            // The backdrop extends 12 pixels past the map on every side.
            borderRect.Inflate(12, 12);

            if(drawBorder) {
                spriteBatch.Draw(blank, borderRect, MAP_BACKGROUND_COLOR);
                // Shrinking by one pixel before the black fill leaves a one-pixel frame in the
                // background colour. Without a border, the black fill covers the whole inflated
                // area.
                borderRect.Inflate(-1, -1);
            }
            spriteBatch.Draw(blank, borderRect, Color.Black);

            var rooms = mAutoMap.GetRooms();
            foreach(THAutoMapRoom room in rooms) {
                var bounds = room.GetBounds();
                var position2 = new RectangleF(position.X + bounds.X * CELL_WIDTH, position.Y + bounds.Y * CELL_HEIGHT, bounds.Width * CELL_WIDTH, bounds.Height * CELL_HEIGHT);
                // A room is culled as a whole by its on-screen rectangle. Its cells are not tested
                // one by one.
                if(mScissorRect.Intersects(position2)) {
                    for(int y = bounds.Top; y < bounds.Bottom; y++) {
                        for(int x = bounds.Left; x < bounds.Right; x++) {
                            Vector2 position3 = position + new Vector2(x * CELL_WIDTH, y * CELL_HEIGHT);
                            var cellType = mAutoMap.GetDataAtCell(x, y);
                            // Cells of this type are not drawn, leaving the black backdrop.
                            if(cellType != THRoomType.Unlodaded) {
                                Color color = Color.Black;
                                switch (cellType) {
                                    case THRoomType.Save: color = SAVE_ROOM_COLOR; break;
                                    case THRoomType.Boss: case THRoomType.FinalBoss: color = BOSS_ROOM_COLOR; break;
                                    case THRoomType.Rusalka: color = RUSALKA_ROOM_COLOR; break;
                                    default: color = GENERIC_CELL_COLOR; break;
                                }

                                RectangleF borderRect2 = new RectangleF(position3.X, position3.Y, CELL_WIDTH, CELL_HEIGHT);
                                spriteBatch.Draw(blank, borderRect2, color);
                                borderRect2.Width -= 1; borderRect2.Height -= 1;
                                // Multiplying a Color scales alpha too, so alpha is forced back to
                                // opaque. Example: the generic colour (128, 0, 128) becomes about
                                // (153, 0, 153).
                                Color color2 = color * CELL_INTERIOR_DARKEN_VAL; color2.A = 255;
                                spriteBatch.Draw(blank, borderRect2, color2);

                                if(x == bounds.Left) {
                                    // The left wall sits one pixel outside the cell, while the
                                    // right and bottom walls (below) cover the cell's last column
                                    // or row.
                                    spriteBatch.Draw(blank, new RectangleF(position3.X - 1, position3.Y, 1, CELL_HEIGHT), WALL_COLOR);
                                }
                                if(x == bounds.Right-1) {
                                    spriteBatch.Draw(blank, new RectangleF(position3.X + CELL_WIDTH - 1, position3.Y, 1, CELL_HEIGHT), WALL_COLOR);
                                }
                                if(y == bounds.Top) {
                                    if(x == bounds.Left) {
                                        // The top-left cell's top wall extends one pixel left to
                                        // fill the corner left open by the outside left wall.
                                        spriteBatch.Draw(blank, new RectangleF(position3.X-1, position3.Y-1, CELL_WIDTH + 1, 1), WALL_COLOR);
                                    } else {
                                        spriteBatch.Draw(blank, new RectangleF(position3.X, position3.Y - 1, CELL_WIDTH, 1), WALL_COLOR);
                                    }
                                }
                                if(y == bounds.Bottom - 1) {
                                    spriteBatch.Draw(blank, new RectangleF(position3.X, position3.Y + CELL_HEIGHT - 1, CELL_WIDTH, 1), WALL_COLOR);
                                }
                            }
                        }
                    }
                }
            }

            var reminders = mAutoMap.GetReminders();
            // A (-1, -1) entry marks an empty reminder slot. Slot i is drawn with texture i,
            // tinted yellow.
            Point reminderNone = new Point(-1, -1);
            for(int i = 0; i < reminders.Count; i++) {
                if(reminders[i] != reminderNone) {
                    var position4 = position + new Vector2(reminders[i].X * CELL_WIDTH, reminders[i].Y * CELL_HEIGHT);
                    if(mScissorRect.Contains(position4)) {
                        spriteBatch.Draw(mReminders[i], position4, REMINDER_COLOR);
                    }
                }
            }

            var doors = mAutoMap.GetDoors();
            foreach(THAutoMapDoor door in doors) {
                // A door is a 1-pixel line inset from the cell corner and 2 pixels long. Example:
                // a right-wall door at cell (2, 3) with a zero origin becomes the rectangle (14,
                // 16, 1, 2).
                var position5 = new RectangleF(0, 0, 1, 1);
                position5.Location = position + new Vector2(door.mX * CELL_WIDTH, door.mY * CELL_HEIGHT);
                if(door.mWall == THCollisionDirs.Right) {
                    position5.X += CELL_WIDTH - 1;
                    position5.Y += 1;
                    position5.Width = 1;
                    position5.Height = CELL_HEIGHT - 3;
                } else if(door.mWall == THCollisionDirs.Bottom) {
                    position5.X += 1;
                    position5.Y += CELL_HEIGHT - 1;
                    position5.Width = CELL_WIDTH - 3;
                    position5.Height = 1;
                } else if(door.mWall == THCollisionDirs.Left) {
                    position5.X -= 1;
                    position5.Y += 1;
                    position5.Width = 1;
                    position5.Height = CELL_HEIGHT - 3;
                } else {
                    position5.X += 1;
                    position5.Y -= 1;
                    position5.Width = CELL_WIDTH - 3;
                    position5.Height = 1;
                }
                if(mScissorRect.Intersects(position5)) {
                    spriteBatch.Draw(blank, position5, DOOR_COLOR);
                }
            }

            var entrances = mAutoMap.GetEntrances();
            // Arrows are placed outside the cell on the entrance's wall side and are not culled by
            // the scissor rectangle. A wall other than the four named ones draws nothing.
            foreach(THAutoMapDoor door in entrances) {
                Vector2 cellPosition = position + new Vector2(door.mX * CELL_WIDTH, door.mY * CELL_HEIGHT);
                if(door.mWall == THCollisionDirs.Right) {
                    cellPosition.X += CELL_WIDTH + 1;
                    cellPosition.Y -= 1;
                    spriteBatch.Draw(mEntranceArrowRight, cellPosition, Color.White);
                } else if(door.mWall == THCollisionDirs.Bottom) {
                    cellPosition.X -= 1;
                    cellPosition.Y += CELL_HEIGHT + 1;
                    spriteBatch.Draw(mEntranceArrowDown, cellPosition, Color.White);
                } else if(door.mWall == THCollisionDirs.Left) {
                    cellPosition.X -= 8;
                    cellPosition.Y -= 1;
                    spriteBatch.Draw(mEntranceArrowLeft, cellPosition, Color.White);
                } else if(door.mWall == THCollisionDirs.Top) {
                    cellPosition.X -= 1;
                    cellPosition.Y -= 8;
                    spriteBatch.Draw(mEntranceArrowUp, cellPosition, Color.White);
                }
            }
        }
    }
}
