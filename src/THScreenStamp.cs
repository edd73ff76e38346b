/*
 * Describes one screen-sized piece of a source map, built from a room map object. It keeps the
 * object's name, its pixel bounds and its Position and Template properties. It also folds the
 * BlockedDoors property into a set of direction flags that template lookups test against a cell's
 * door walls.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WelveRex;

namespace WelveRex
{
    // A section of the map that has a certain template; room, corridor, shaft. Described by a room-based mapobject.
    class THScreenStamp
    {
        THMapObject mMapObject;
        public Rectangle mBounds;
        public string mPosition;
        public string mName;
        public string mTemplateName;
        public THCollisionDirs mBlockedDoors = THCollisionDirs.None;

        public THScreenStamp( THMapObject sourceRoom )
        {
            mMapObject = sourceRoom;
            mName = mMapObject.mName;
            mBounds = sourceRoom.ConstructBounds();
            mPosition = sourceRoom.GetProperty( "Position" );
            mTemplateName = sourceRoom.GetProperty( "Template" );
            string blockedDoors = sourceRoom.GetProperty( "BlockedDoors" );
            if( !String.IsNullOrEmpty( blockedDoors ) )
            {
                // Each comma-separated name is parsed case-insensitively and OR-ed in, so
                // "left,Top" yields Left|Top; an unknown name makes Enum.Parse throw.
                string[] blockedDirections = blockedDoors.Split( new char[] { ',' } );
                foreach( string dir in blockedDirections )
                {
                    THCollisionDirs blockDir = (THCollisionDirs)Enum.Parse( typeof( THCollisionDirs ), dir, true );
                    mBlockedDoors |= blockDir;
                }
            }
        }
    }
}
