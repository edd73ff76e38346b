/*
 * Pairs a map object with a collidable built from a rectangle, so region code can test the area
 * and still reach the object it belongs to.
 */
using Microsoft.Xna.Framework;


namespace WelveRex
{
    class THGenericRegion
    {
        protected THMapObject mMapObject;
        protected THCollidable mBounds;

        public THGenericRegion(THMapObject mapObject, RectangleF bounds)
        {
            mMapObject = mapObject;
            mBounds = new THCollidable(bounds);
        }

        public THCollidable GetBounds()
        {
            return mBounds;
        }

        public THMapObject GetMapObject()
        {
            return mMapObject;
        }
    }


}
