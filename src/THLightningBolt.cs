/*
 * Renders a jagged, animated lightning bolt along a ray and works out where that ray hits tiles or
 * enemies. The owning weapon sets the start point, end point, scale, width and other look
 * settings, then calls Update once per frame and Draw afterwards. Update re-blends the random
 * offset set, runs the collision tests and fixes mEndPoint, damage and the impact sprite. Draw
 * then rebuilds a quad strip from mRay, mEndPoint and the blended offsets, and renders it with the
 * gameplay laser effect. Shutdown must be called to release the two GPU buffers made in the
 * constructor.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
namespace WelveRex
{
	class THLightningBolt
	{
		// Constants
		private const int MAX_SEGMENTS = 64;
		/// <summary>
		/// There is one more point than segments because each segment spans two points. Generate
		/// never writes the first or last point, so both keep a zero offset and the bolt stays
		/// pinned at its ends.
		/// </summary>
		private const int MAX_POINTS = MAX_SEGMENTS + 1;
		/// <summary>
		/// Random offset limits before scaling: up to 32 units across the ray (a point's Y) and 4
		/// units along it (a point's X).
		/// </summary>
		private const int MAX_NORMAL_OFFSET = 32;
		private const int MAX_TANGENTIAL_OFFSET = 4;
		private const float SEGMENT_LENGTH = 4f;
		/// <summary>
		/// Offsets fade in over this distance from either end.
		/// </summary>
		private const float EASE_IN_LENGTH = SEGMENT_LENGTH * 4f;
		/// <summary>
		/// Number of frames spent blending from one random shape to the next.
		/// </summary>
		private const float BLEND_FRAMES = 4f;

		// Inspector Settings
		public float mWidth = 13f;

		// General
		private Color mColor = Color.White;
		private THWeapon mWeapon;

		// Collision
		private THRay mRay;
		private Vector2 mEndPoint;
		private THRay mLastRay;
		private Vector2 mLastEndPoint;

		// Rendering
		private Texture2D mLightningTexture;
		private THSprite mImpactSprite;
		/// <summary>
		/// mCurrentPoints is the set that gets drawn; Generate lerps it between mPreviousPoints and
		/// mNextPoints, and those two arrays are swapped rather than copied.
		/// </summary>
		private Vector2[] mCurrentPoints = new Vector2[MAX_POINTS];
		private Vector2[] mPreviousPoints = new Vector2[MAX_POINTS];
		private Vector2[] mNextPoints = new Vector2[MAX_POINTS];
		private VertexPositionColorTexture[] mVertices;
		private short[] mIndices;
		private VertexBuffer mVertexBuffer;
		private IndexBuffer mIndexBuffer;

		// Logic
		private bool mShowImpact = true;
		private Color mImpactColor = Color.White;
		private Vector2 mImpactScale = new Vector2(1, 1);
		private bool mVisible = true;
		private float mUVScrollAmount = 0f;
		private float mUVScrollRate = 2f;
		private bool mSurfaceContact = false;
		private bool mDamageableTileContact = false;
		private float mIntersectionPoint = 0;
		private bool mToggleDamage = true;
		private float mDamageFrames = 0;
		
        public THLightningBolt(THWeapon weapon, ContentManager content, Texture2D texture, float width, THSpriteData spriteData, Texture2D spriteTexture, string impactAnimation)
        {
            mWeapon = weapon;
            mLightningTexture = texture;
			mWidth = width;

			// The vertex array holds 65 pairs, one vertex on each side of the bolt per point. The
			// index array holds six indices, two triangles, for each of the 64 segments.
			mVertices = new VertexPositionColorTexture[MAX_SEGMENTS * 2 + 2];
			mIndices = new short[MAX_SEGMENTS * 2 * 3];
			short vert = 0;
			int index = 0;
			for(int i = 0; i < MAX_SEGMENTS; i++)
			{
				// Each quad joins the pair vert/vert+1 to the next pair using triangles
				// (v,v+1,v+2) and (v+2,v+3,v+1). For segment 1, vert is 2, giving 2,3,4,4,5,3. The
				// index pattern never changes; Draw rewrites only the vertices.
				mIndices[index++] = vert;
				mIndices[index++] = (short)(vert + 1);
				mIndices[index++] = (short)(vert + 2);
				mIndices[index++] = (short)(vert + 2);
				mIndices[index++] = (short)(vert + 3);
				mIndices[index++] = (short)(vert + 1);
				vert += 2;
			}
			mVertexBuffer = new VertexBuffer(THGame.mGame.GraphicsDevice, typeof(VertexPositionColorTexture), mVertices.Length, BufferUsage.WriteOnly);
			mIndexBuffer = new IndexBuffer(THGame.mGame.GraphicsDevice, typeof(short), mIndices.Length, BufferUsage.WriteOnly);

			// Without an impact animation mImpactSprite stays null, and every later impact step
			// checks for that.
			if(impactAnimation != null)
			{
				mImpactSprite = new THSprite(spriteData, spriteTexture);
				mImpactSprite.PlayAnimation(impactAnimation, true);
				mImpactSprite.SetVisible(false);
			}

			// Fill in the points initially
			Generate(0f);
        }

		internal void Shutdown()
		{
			mVertexBuffer.Dispose();
			mIndexBuffer.Dispose();
		}

		public Vector2 GetStartPos()
		{
			return mRay.mStartPoint;
		}

		internal void SetStartPos(Vector2 startPos)
		{
			mRay.mStartPoint = startPos;
		}

		internal void SetEndPos(Vector2 endPos)
		{
			// Only the direction and a length capped at 256 are stored. A target 300 units away
			// therefore gives a 256-unit ray, and a later SetStartPos moves the whole ray.
			Vector2 delta = endPos - mRay.mStartPoint;
			float length = delta.Length();
			delta.Normalize();
			mRay.mDirection = delta;
			mRay.mLength = Math.Min(length, 256f);
		}

		public Vector2 GetEndPos()
		{
			return mEndPoint;
		}

		/// <summary>
		/// Scales each newly rolled offset set, so a change shows up gradually over the next blend
		/// cycle.
		/// </summary>
		private float mScale = 1f;
		internal void SetScale(float scale)
		{
			mScale = scale;
		}

		internal void SetColor(Color color)
		{
			mColor = color;
		}

		internal void SetWidth(float width)
		{
			mWidth = width;
		}

		public bool GetVisible()
		{
			return mVisible;
		}

		internal void SetVisible(bool onoff)
		{
			mVisible = onoff;
		}

		internal void ShowImpact(bool onoff)
		{
			mShowImpact = onoff;
		}

		internal void SetImpactColor(Color color)
		{
			mImpactColor = color;
		}

		internal void SetImpactScale(Vector2 scale)
		{
			mImpactScale = scale;
		}

		internal void SetScrollRate(float val)
		{
			mUVScrollRate = val;
		}

		public bool GetSurfaceContact()
		{
			return mSurfaceContact;
		}

		public bool GetDamageableTileContact()
		{
			return mDamageableTileContact;
		}

		internal void ToggleDamage(bool onoff)
		{
			mToggleDamage = onoff;
		}

		// It's a bolt!
		private float mBlendFrames = BLEND_FRAMES;
		/// <summary>
		/// Fills the interior points with random offsets and then smooths them in place with a
		/// three-point average. Because the pass runs left to right, each average already uses the
		/// smoothed previous point. Random.Next excludes its upper bound, so X falls in -4..3 and Y
		/// in -32..31, both before multiplying by scale.
		/// </summary>
		private static void Generate(Vector2[] points, float scale)
		{
			for (int i = 1; i < points.Length - 1; i++)
			{
				Vector2 point;
				point.X = THGame.mGame.GetDateTimeRandom().Next(-MAX_TANGENTIAL_OFFSET, MAX_TANGENTIAL_OFFSET);
				point.Y = THGame.mGame.GetDateTimeRandom().Next(-MAX_NORMAL_OFFSET, MAX_NORMAL_OFFSET);
				point *= scale;
				points[i] = point;
			}

			for (int i = 1; i < points.Length - 1; i++)
			{
				points[i] = (points[i - 1] + points[i] + points[i + 1]) / (3f);
			}
		}

		/// <summary>
		/// mBlendFrames starts at BLEND_FRAMES, so the constructor's Generate(0f) rolls a first
		/// target at once and blends toward it from the zeroed previous set. At one frame per call
		/// the factor runs 0.25, 0.5, 0.75, then wraps to 0. At that point the old target becomes
		/// the start, so the shape continues with no jump.
		/// </summary>
		internal void Generate(float elapsedFrames)
		{
			mBlendFrames += elapsedFrames;
			if (mBlendFrames >= BLEND_FRAMES)
			{
				mBlendFrames -= BLEND_FRAMES;
				Vector2[] tmp = mPreviousPoints;
				mPreviousPoints = mNextPoints;
				mNextPoints = tmp;
				Generate(mNextPoints, mScale);
			}

			float blendfactor = mBlendFrames / BLEND_FRAMES;
			for (int i = 1; i < mCurrentPoints.Length - 1; i++)
			{
				mCurrentPoints[i] = Vector2.Lerp(mPreviousPoints[i], mNextPoints[i], blendfactor);
			}
		}

		/// <summary>
		/// Tests run in order: the start point against tiles, then the deepest tile hit along the
		/// ray, then an enemy hit, which can override the tile result. The distance chosen sets
		/// mEndPoint, the impact sprite and any tile damage.
		/// </summary>
		internal void Update(float elapsedFrames, THCharacter character)
		{
			Generate(elapsedFrames);

			mDamageableTileContact = false;

			float elapsedSeconds = elapsedFrames / 60f;

			mUVScrollAmount += mUVScrollRate * elapsedSeconds;

			THTileMap map = THGame.GetGameplay().GetCurrentTileMap();
			THCollisionResults collisionResult = new THCollisionResults();

			// A start point already inside a surface gives a hit distance of zero, which collapses
			// the bolt onto its start.
			if (THPhysics.ComputePointCollision(mRay.mStartPoint, map, true, true, mWeapon.GetDamageTypeMask(), out collisionResult))
			{
				mSurfaceContact = true;
				mIntersectionPoint = 0f;
			}
			else
			{
				// The same result object goes on to the enemy test, so it starts from the full ray
				// length unless the tile test writes a nearer hit.
				collisionResult.mIntersectionPoint = mRay.mLength;
				if (THRectanglePhysics.ComputeDeepestRayIntersection(ref mRay, map, false, true, true, mWeapon.GetDamageTypeMask(), ref collisionResult))
				{
					mSurfaceContact = true;
					mIntersectionPoint = collisionResult.mIntersectionPoint;
				}
				else
				{
					mSurfaceContact = false;
				}
			}

			// An enemy hit replaces the tile distance outright; the two distances are not compared
			// here.
			bool enemyHit = mWeapon.ComputeDeepestRayEnemyCollision(character.GetAllegiance(), ref mRay, ref collisionResult);
			if (enemyHit)
			{
				mSurfaceContact = true;
				mIntersectionPoint = collisionResult.mIntersectionPoint;
			}

			// This runs only while damage is on. A damageable character is skewered on every frame
			// it is hit. Any other character gives a metallic ping, which sets mDamageFrames to
			// the damage period; the following frames on such a target count it down until the
			// next ping.
			if (mToggleDamage && collisionResult.mCharacter != null)
			{
				if (mWeapon.CanDamageCharacter(collisionResult.mTargetFlags, collisionResult.mCharacter))
				{
					mWeapon.SkewerCharacter(character, ref collisionResult);
				}
				else if (mDamageFrames <= 0)
				{
					THGame.mGame.mAudio.mMetallicPingSound.Play();
					mDamageFrames = mWeapon.GetDamagePeriod();
				}
				else
				{
					mDamageFrames -= elapsedFrames;
				}
			}

			if (mSurfaceContact)
			{
				// Show impacts
				map.GetTiles();

				// The end point sits at the chosen hit distance along the ray.
				mEndPoint = mRay.mStartPoint + mRay.mDirection * mIntersectionPoint;
				if (mImpactSprite != null)
				{
					if (mShowImpact)
					{
						mImpactSprite.SetVisible(true);
						mImpactSprite.SetPosition(mEndPoint);
						mImpactSprite.SetTint(mImpactColor.ToVector4());
						mImpactSprite.SetScale(mImpactScale);
						mImpactSprite.SetAngle(THUtil.GetAngleFromVector(mRay.mDirection));
						mImpactSprite.Update(elapsedFrames);
					}
					else
					{
						mImpactSprite.SetVisible(false);
					}
				}

				// Destroy [damageable] tile contacts
				if (mToggleDamage && collisionResult.mCharacter == null && collisionResult.mTileIndex != -1 && map.GetDamageableBy(collisionResult.mTileIndex, mWeapon.GetDamageTypeMask()))
				{
					// Reached only when no character was hit and the tile is damageable by this
					// weapon's damage mask. Contact is reported only if SkewerTile returns true.
					if (mWeapon.SkewerTile(collisionResult.mTileIndex))
					{
						mDamageableTileContact = true;
					}
				}
			}
			else
			{
				// With no contact the bolt runs the full clamped ray length.
				mEndPoint = mRay.mStartPoint + mRay.mDirection * mRay.mLength;
				if (mImpactSprite != null)
				{
					mImpactSprite.SetVisible(false);
				}
				mIntersectionPoint = mRay.mLength;
			}
		}

		internal void Draw(SpriteBatch spriteBatch, GraphicsDevice device, THCamera camera)
		{
			if(!mVisible)
			{
				return;
			}

			Effect effect = THGame.GetGameplay().GetLaserEffect();
			Vector2 laser = mEndPoint - mRay.mStartPoint;
			float laserLength = laser.Length();
			// Segments are 4 units long, rounded up and capped at 64. A 30-unit bolt uses
			// ceil(7.5) = 8 segments, 9 vertex pairs and 16 triangles; a 256-unit bolt fills all
			// 64.
			int segments = (int)Math.Ceiling(laserLength / SEGMENT_LENGTH);
			segments = Math.Min(segments, MAX_SEGMENTS);

			if (segments > 0)
			{
				// v starts half a texel in, and the far edge sits one full texture height further.
				// u starts at minus the scroll amount, so the texture slides along the bolt as
				// mUVScrollAmount grows, wrapping under PointWrap.
				float v = 0.5f / mLightningTexture.Height;
				float dv = 1f;
				Vector2 currUVPos = new Vector2(-mUVScrollAmount, v);

				THRay ray = mRay;

				Vector2 prevDir = ray.mDirection;
				Vector2 prevPos = ray.mStartPoint;
				Vector2 stepDelta = ray.mDirection * SEGMENT_LENGTH;
				Vector2 nextDir = new Vector2(-ray.mDirection.Y, ray.mDirection.X);

				Vector2 topNormal = nextDir;
				Vector2 bottomNormal = -nextDir;

				Vector2 previousOffset = mCurrentPoints[0];

				int currVert = 0;

				for(int i = 0; i < segments; i++)
				{
					Vector2 nextPos = prevPos + stepDelta;
					Vector2 nextOffset = mCurrentPoints[i + 1];

					float distFromStart = (nextPos - ray.mStartPoint).Length();
					float distFromEnd = (mEndPoint - nextPos).Length();
					float distFromEdge = Math.Min(distFromStart, distFromEnd);

					// A point 8 units from the nearer end keeps half its offset; from 16 units on,
					// it keeps all of it.
					float offsetScale = Math.Min(distFromEdge / EASE_IN_LENGTH, 1f);
					nextOffset = Vector2.Lerp(Vector2.Zero, nextOffset, offsetScale);
					// Turns the ray-relative offset (X along the ray, Y across it) into world
					// space.
					nextOffset = ray.mDirection * nextOffset.X + nextDir * nextOffset.Y;

					Vector2 tpos = prevPos + previousOffset;
					Vector2 dpos = nextPos + nextOffset;
					Vector2 delta = dpos - tpos;
					float deltaLength = delta.Length();
					delta.Normalize();
					// Each vertex pair sits at the displaced start of its segment. Its side
					// direction averages the previous and current segment directions, so
					// neighbouring quads share one mitred edge.
					Vector2 newDirection = (prevDir + delta) * 0.5f;
					newDirection.Normalize();
					topNormal = new Vector2(-newDirection.Y, newDirection.X);
					bottomNormal = new Vector2(newDirection.Y, -newDirection.X);

					Vector2 pos = tpos + bottomNormal * mWidth * 0.5f;
					mVertices[currVert].Position.X = pos.X;
					mVertices[currVert].Position.Y = pos.Y;
					mVertices[currVert].TextureCoordinate.X = currUVPos.X;
					mVertices[currVert].TextureCoordinate.Y = currUVPos.Y;
					mVertices[currVert].Color = mColor;

					pos = tpos + topNormal * mWidth * 0.5f;
					mVertices[currVert + 1].Position.X = pos.X;
					mVertices[currVert + 1].Position.Y = pos.Y;
					mVertices[currVert + 1].TextureCoordinate.X = currUVPos.X;
					mVertices[currVert + 1].TextureCoordinate.Y = currUVPos.Y + dv;
					mVertices[currVert + 1].Color = mColor;

					// u advances by the displaced segment length in texture widths, which keeps
					// texture density even on bent segments.
					float du = deltaLength / mLightningTexture.Width;

					currUVPos.X += du;

					prevDir = delta;
					prevPos = nextPos;
					previousOffset = nextOffset;

					currVert += 2;
				}

				{
					// The closing pair sits at the exact end point and reuses the last segment's
					// normals.
					Vector2 pos = mEndPoint + bottomNormal * mWidth * 0.5f;
					mVertices[currVert].Position.X = pos.X;
					mVertices[currVert].Position.Y = pos.Y;
					mVertices[currVert].TextureCoordinate.X = currUVPos.X;
					mVertices[currVert].TextureCoordinate.Y = currUVPos.Y;
					mVertices[currVert].Color = mColor;

					pos = mEndPoint + topNormal * mWidth * 0.5f;
					mVertices[currVert + 1].Position.X = pos.X;
					mVertices[currVert + 1].Position.Y = pos.Y;
					mVertices[currVert + 1].TextureCoordinate.X = currUVPos.X;
					mVertices[currVert + 1].TextureCoordinate.Y = currUVPos.Y + dv;
					mVertices[currVert + 1].Color = mColor;
				}

				// Whole arrays are uploaded, but only vertsNeeded vertices and primsNeeded
				// triangles are drawn.
				mVertexBuffer.SetData(mVertices);
				mIndexBuffer.SetData(mIndices);

				device.DepthStencilState = DepthStencilState.None;
				// CullNone draws every quad whatever its winding after the bolt bends.
				device.RasterizerState = RasterizerState.CullNone;
				device.BlendState = BlendState.NonPremultiplied;
				device.SamplerStates[0] = SamplerState.PointWrap;

		        device.Indices = mIndexBuffer;
		        device.SetVertexBuffer(mVertexBuffer);

				device.Textures[0] = mLightningTexture;

				THGame.mGraphics.SetEffectViewport(effect, camera);
				THGraphics.SetEffectParameter(effect, "LaserTexture", mLightningTexture);
				effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];

				int vertsNeeded = (segments + 1) * 2;
				int primsNeeded = segments * 2;
				foreach(EffectPass pass in effect.CurrentTechnique.Passes)
				{
					pass.Apply();
					device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertsNeeded, 0, primsNeeded);
				}

				device.SetVertexBuffer(null);
			}

			{
				// The impact sprite is drawn in its own immediate, additive batch, and only when
				// enabled and visible.
				if (mImpactSprite != null && mShowImpact)
				{
					Effect effectKai = THGame.mGame.GetSpriteEffect();
					effectKai.CurrentTechnique = effectKai.Techniques["DefaultTechnique"];

					if (mImpactSprite.GetVisible())
					{
						THGame.mGraphics.SetEffectViewport(effectKai, camera);
						spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, effectKai);
						mImpactSprite.Draw(spriteBatch);
						spriteBatch.End();
					}
				}

				mLastRay = mRay;
				mLastEndPoint = mEndPoint;
			}
		}
	}
}
