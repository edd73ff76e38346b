/*
 * Builds a stamp description from a map object: its pixel bounds, its name, its Position and
 * Template properties, and a door mask parsed from the comma-separated BlockedDoors property.
 */
namespace WelveRex
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;

    internal class THScreenStamp
    {
        private THMapObject mMapObject;
        public Rectangle mBounds;
        public String mPosition;
        public String mName;
        public String mTemplateName;
        public THCollisionDirs mBlockedDoors;

        public THScreenStamp(THMapObject sourceRoom)
        {
            mMapObject = sourceRoom;
            mName = mMapObject.mName;

            mBounds = sourceRoom.ConstructBounds();

            mPosition = sourceRoom.GetProperty("Position");

            mTemplateName = sourceRoom.GetProperty("Template");

            String blocked = sourceRoom.GetProperty("BlockedDoors");
            if (!String.IsNullOrEmpty(blocked))
            {
                // Each name is parsed case-insensitively and OR-ed in, so "Left,top" gives
                // Left|Top. Enum.Parse throws on a name the enum lacks, and an empty or null
                // property leaves the mask at its default value.
                foreach (String blockedDir in blocked.Split(','))
                {
                    THCollisionDirs dir = (THCollisionDirs)Enum.Parse(typeof(THCollisionDirs), blockedDir, true);
                    mBlockedDoors |= dir;
                }
            }
        }
    }
}
