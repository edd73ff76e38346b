/*
 * Holds the result of one circle collision step: where the circle ends up, its velocity
 * afterwards, the time consumed, the contact point, how it reacted and what kind of shape it hit.
 */
namespace WelveRex {
public struct THCircleCollisionResults {
    #region Public

    public THCircleCollisionResults(Microsoft.Xna.Framework.Vector2 position, Microsoft.Xna.Framework.Vector2 velocity, float deltaT, uint aCollisionDirs) {
        this.mNewPosition = position;
        this.mNewVelocity = velocity;
        this.mDeltaT = deltaT;
        this.mContactPoint = new Microsoft.Xna.Framework.Vector2();
        // A new result starts with no reaction, a zero contact point and a line-segment shape type
        // until a collision routine fills them in.
        this.mReactionType = THCollisionReactionType.None;
        this.mCollidableType = THCollidableType.LINESEGMENT;
    }

    #endregion


    public Microsoft.Xna.Framework.Vector2 mNewPosition;
    public Microsoft.Xna.Framework.Vector2 mNewVelocity;
    public float mDeltaT;
    public Microsoft.Xna.Framework.Vector2 mContactPoint;
    public THCollisionReactionType mReactionType;
    public THCollidableType mCollidableType;
}
}
