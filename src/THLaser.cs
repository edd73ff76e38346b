/*
 * Renders a beam as one textured quad and works out what the beam hits. Each frame the owner sets
 * the start point, the end point (stored only as direction and length), the width and the flags,
 * then calls Update. Update shortens the ray to the nearest tile or enemy hit, places the impact
 * sprite and applies damage through the owning weapon. Draw rebuilds the four vertices from that
 * resolved end point and uploads them. With collision disabled, the beam runs its full length and
 * damages everything along the ray.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace WelveRex
{
	class THLaser
	{
		THWeapon mWeapon;
		/// <summary>
		/// Push-back is nonzero only when the hit lies within this fraction of the ray length from
		/// the start.
		/// </summary>
		static float PUSHBACK_LENGTH_THRESHOLD = 0.15f;

		public RectangleF mTexCoords;
		THRay mRay;
		Vector2 mEndPoint;
		THRay mLastRay;
		Vector2 mLastEndPoint;

		// Rendering members
		Color mColor = Color.White;
		public float mWidth = 5.0f;
		Texture2D mLaserTexture;
		bool mShowImpact = true;
		Color mImpactColor = Color.White;
		Vector2 mImpactScale = new Vector2(1.0f, 1.0f);

		THSprite mImpactSprite;

		/// <summary>
		/// There are four vertices and six indices, reused every frame for a single quad.
		/// </summary>
		VertexPositionColorTexture[] mVertices;
		short[] mIndices;
		DynamicVertexBuffer mVertexBuffer;
		DynamicIndexBuffer mIndexBuffer;
		BlendState mBlendState = BlendState.Additive;
		bool mVisible = true;
		float mUVScrollAmount;
		float mUVScrollRate = 2.0f;
		bool mSurfaceContact;
		bool mDamageableTileContact;
		float mIntersectionPoint;
		bool mEnableCollision = true;

		float mDamageFrames;
		bool mToggleDamage = true;

		public THLaser(THWeapon weapon, ContentManager content, Texture2D laserTexture, float width, THSpriteData spriteData, Texture2D spriteTexture, string impactAnimation)
		{
			mWeapon = weapon;
			mLaserTexture = laserTexture;
			mWidth = width;

			// Create vertices and indices for quad made out of two triangles
			mVertices = new VertexPositionColorTexture[4];
			mIndices = new short[6];
			short i = 0;
			int j = 0;
			// The two triangles are (0,1,2) and (1,3,2). In Draw, vertices 0 and 1 are the start
			// and end on one side of the beam, and 2 and 3 are the start and end on the other
			// side.
			mIndices[j++] = (short)(i);
			mIndices[j++] = (short)(i + 1);
			mIndices[j++] = (short)(i + 2);
			mIndices[j++] = (short)(i + 1);
			mIndices[j++] = (short)(i + 3);
			mIndices[j++] = (short)(i + 2);
			
			mVertexBuffer = new DynamicVertexBuffer(THGame.mGame.GraphicsDevice, VertexPositionColorTexture.VertexDeclaration, mVertices.Length, BufferUsage.WriteOnly);
			// Under XNA and FNA dynamic buffers can lose contents on device loss, and the
			// ...ContentLost handlers refill them from the cached arrays. MonoGame never loses
			// them and has no ContentLost event, so nothing is hooked.
			mIndexBuffer = new DynamicIndexBuffer(THGame.mGame.GraphicsDevice, typeof(short), mIndices.Length, BufferUsage.WriteOnly);

			// Without an impact animation there is no sprite, which is why every later use checks
			// mImpactSprite for null.
			if (impactAnimation != null)
			{
				mImpactSprite = new THSprite(spriteData, spriteTexture);
				mImpactSprite.PlayAnimation(impactAnimation, true);
				mImpactSprite.SetVisible(false);
			}
		}

		internal void Shutdown()
		{
			mVertexBuffer.Dispose();
			mIndexBuffer.Dispose();
		}

		void VertexBufferContentLost(object sender, EventArgs e)
		{
			int count = 4;
			// This refills all four vertices from the cached array.
			mVertexBuffer.SetData<VertexPositionColorTexture>(0, mVertices, 0, count, VertexPositionColorTexture.VertexDeclaration.VertexStride);
		}

		void IndexBufferContentLost(object sender, EventArgs e)
		{
			mIndexBuffer.SetData(mIndices);
		}

		public Vector2 GetStartPos()
		{
			return mRay.mStartPoint;
		}

		internal void SetStartPos(Vector2 startPos)
		{
			mRay.mStartPoint = startPos;
		}

		/// <summary>
		/// Only direction and length are stored here. The actual end point is set later by Update,
		/// so SetStartPos must be called first.
		/// </summary>
		internal void SetEndPos(Vector2 endPos)
		{
			Vector2 direction = endPos - mRay.mStartPoint;
			float length = direction.Length();
			direction.Normalize();
			mRay.mDirection = direction;
			mRay.mLength = length;
		}

		internal void SetLength(float length)
		{
			mRay.mLength = length;
		}

		public Vector2 GetEndPos()
		{
			return mEndPoint;
		}

		/// <summary>
		/// This is the resolved length after Update, which can be shorter than the ray length when
		/// something was hit.
		/// </summary>
		public float GetLength()
		{
			return (mEndPoint - mRay.mStartPoint).Length();
		}

		public Vector2 GetDirection()
		{
			return mRay.mDirection;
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

		internal void SetRenderType(THRenderType renderType)
		{
			mBlendState = THUtil.GetBlendState(renderType);
		}

		public bool GetSurfaceContact()
		{
			return mSurfaceContact;
		}

		public bool GetDamageableTileContact()
		{
			return mDamageableTileContact;
		}

		internal void EnableCollision(bool onoff)
		{
			mEnableCollision = onoff;
		}

		/// <summary>
		/// Push-back is 1 at the muzzle and falls to 0 at 15% of the ray length. For a 200-long ray
		/// the cutoff is 30: a hit at 15 gives 0.5, and a hit at 40 is clamped to 0.
		/// </summary>
		public float GetPushBack()
		{
			float pushBack;
			if (mSurfaceContact && mRay.mLength != 0)
			{
				pushBack = 1.0f - mIntersectionPoint / (mRay.mLength * PUSHBACK_LENGTH_THRESHOLD);
				pushBack = MathHelper.Clamp(pushBack, 0.0f, 1.0f);
			}
			else
			{
				pushBack = 0.0f;
			}
			return pushBack;
		}

		internal void ToggleDamage(bool onoff)
		{
			mToggleDamage = onoff;
		}

		internal void Update(float elapsedFrames, THCharacter character)
		{
			// This flag is reset every frame and set again only when a damageable tile is actually
			// skewered below.
			mDamageableTileContact = false;

			// Frames are converted at 60 per second. At a rate of 4, one frame advances the scroll
			// by about 0.067.
			float elapsedSeconds = elapsedFrames / 60.0f;
			mUVScrollAmount += mUVScrollRate * elapsedSeconds;

			// Without collision the beam ignores blockers, runs its full length, damages
			// characters along the ray and damages tiles along the ray.
			if (!mEnableCollision)
			{
				mEndPoint = mRay.mStartPoint + mRay.mDirection * mRay.mLength;
				mIntersectionPoint = mRay.mLength;
				if (mToggleDamage)
				{
					mWeapon.ComputeAOERayCharacterCollisionAndDamage(character, character.GetAllegiance(), mRay);
					
					// Damage tiles along ray
					mWeapon.SkewerTilesInRay(mRay);
				}
				return;
			}

			// Check if laser is blocked by tiles

			THTileMap tileMap = THGame.GetGameplay().GetCurrentTileMap();
			THCollisionResults results = new THCollisionResults();

			// If the start point is already inside a tile, contact is at distance 0 and the
			// resolved beam has zero length.
			if (THPhysics.ComputePointCollision(mRay.mStartPoint, tileMap, true, true, mWeapon.GetDamageTypeMask(), out results))
			{
				mSurfaceContact = true;
				mIntersectionPoint = 0.0f;
			}
			else
			{
				// The full length is preset as the intersection before the ray test. The same
				// results object is then passed to the enemy test below.
				results.mIntersectionPoint = mRay.mLength;
				if (THRectanglePhysics.ComputeDeepestRayIntersection(ref mRay, tileMap, false, true, true, mWeapon.GetDamageTypeMask(), ref results))
				{
					mSurfaceContact = true;
					mIntersectionPoint = results.mIntersectionPoint;
				}
				else
				{
					mSurfaceContact = false;
				}
			}

			// Check if any character is closer than the surface

			bool enemyContact = mWeapon.ComputeDeepestRayEnemyCollision(character.GetAllegiance(), ref mRay, ref results);
			// An enemy hit replaces the tile intersection distance.
			if (enemyContact)
			{
				mSurfaceContact = true;
				mIntersectionPoint = results.mIntersectionPoint;
			}

			if (mToggleDamage && results.mCharacter != null)
			{
				if (mWeapon.CanDamageCharacter(results.mTargetFlags, results.mCharacter))
				{
					mWeapon.SkewerCharacter(character, ref results);
				}
				else
				{
					// Play impact sound "tink" if we hit an enemy invincible	
					if (mDamageFrames <= 0.0f)
					{
						THGame.mGame.mAudio.mMetallicPingSound.Play();
						mDamageFrames = mWeapon.GetDamagePeriod();
					}
					else
					{
						mDamageFrames -= elapsedFrames;
					}
				}
			}

			// Update impact sprite

			if (mSurfaceContact)
			{
				tileMap.GetTiles();

				// The beam is cut off at the hit distance.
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

				// Damage tile along ray

				if (mToggleDamage)
				{
					// Tiles are damaged only when no character was hit and a tile was reported (an
					// index of -1 means none).
					if (results.mCharacter == null && results.mTileIndex != -1)
					{
						if (tileMap.GetDamageableBy(results.mTileIndex, mWeapon.GetDamageTypeMask()))
						{
							if (mWeapon.SkewerTile(results.mTileIndex))
								this.mDamageableTileContact = true;
						}
					}
				}
			}
			else
			{
				mEndPoint = mRay.mStartPoint + mRay.mDirection * mRay.mLength;
				if (mImpactSprite != null)
				{
					mImpactSprite.SetVisible(false);
				}
				mIntersectionPoint = mRay.mLength;
			}

			// Wider lasers do AOE damage

			if (mWidth > 10.0f)
			{
				// A beam wider than 10 also damages a box along the resolved beam. Its X extent is
				// the beam length and its Y extent is 0.75 × width, so a width of 20 gives 15.
				THCollidable collidable = new THCollidable(THCollidableType.ORIENTEDRECTANGLE);
				collidable.mCenter = (mEndPoint + mRay.mStartPoint) * 0.5f;
				collidable.mExtents.X = (mEndPoint - mRay.mStartPoint).Length();
				collidable.mExtents.Y = mWidth * 0.75f;
				collidable.mAngle = THUtil.GetAngleFromVector(mRay.mDirection);
				mWeapon.ComputeAOECharacterCollisionAndDamage(character, character.GetAllegiance(), collidable);
				mWeapon.DamageTilesInBounds(collidable);
			}
		}

		internal void Draw(SpriteBatch spriteBatch, GraphicsDevice device, THCamera camera)
		{
			if (!mVisible)
				return;

			THRay ray;
			Vector2 endPos;

			// Set positions
			ray = mRay;
			endPos = mEndPoint;
			Effect effect = THGame.GetGameplay().GetLaserEffect();

			Vector2 dir;
			// dir and dir2 are the two perpendiculars to the beam, used to offset the quad edges
			// by half the width on each side.
			dir.X = -ray.mDirection.Y;
			dir.Y = ray.mDirection.X;
			
			Vector2 dir2;
			dir2.X = ray.mDirection.Y;
			dir2.Y = -ray.mDirection.X;

			// Set UV coordinates
			float amountX = mUVScrollAmount;

			float length = (mEndPoint - mRay.mStartPoint).Length();

			// U scrolls backwards by the accumulated amount. U spans length / texture width, so
			// with PointWrap a 256-long beam on a 64-wide texture repeats the texture 4 times. V
			// starts half a texel in.
			mTexCoords.X = -amountX;
			mTexCoords.Y = 0.5f / mLaserTexture.Height;
			mTexCoords.Width = length / mLaserTexture.Width;
			mTexCoords.Height = 1.0f;

			// Set vertices

			Vector2 p;
			p = ray.mStartPoint + (dir2 * mWidth * 0.5f);
			mVertices[0].Position.X = p.X;
			mVertices[0].Position.Y = p.Y;
			mVertices[0].TextureCoordinate.X = mTexCoords.X;
			mVertices[0].TextureCoordinate.Y = mTexCoords.Y;
			mVertices[0].Color = mColor;

			p = endPos + (dir2 * mWidth * 0.5f);
			mVertices[1].Position.X = p.X;
			mVertices[1].Position.Y = p.Y;
			mVertices[1].TextureCoordinate.X = mTexCoords.X + mTexCoords.Width;
			mVertices[1].TextureCoordinate.Y = mTexCoords.Y;
			mVertices[1].Color = mColor;

			p = ray.mStartPoint + (dir * mWidth * 0.5f);
			mVertices[2].Position.X = p.X;
			mVertices[2].Position.Y = p.Y;
			mVertices[2].TextureCoordinate.X = mTexCoords.X;
			mVertices[2].TextureCoordinate.Y = mTexCoords.Y + mTexCoords.Height;
			mVertices[2].Color = mColor;

			p = endPos + (dir * mWidth * 0.5f);
			mVertices[3].Position.X = p.X;
			mVertices[3].Position.Y = p.Y;
			mVertices[3].TextureCoordinate.X = mTexCoords.X + mTexCoords.Width;
			mVertices[3].TextureCoordinate.Y = mTexCoords.Y + mTexCoords.Height;
			mVertices[3].Color = mColor;

			// The vertices change every frame, so both buffers are uploaded on every Draw.
			mVertexBuffer.SetData<VertexPositionColorTexture>(mVertices);
			mIndexBuffer.SetData(mIndices);
			
			device.DepthStencilState = DepthStencilState.None;
			device.RasterizerState = RasterizerState.CullNone;
			device.BlendState = mBlendState;
			device.SamplerStates[0] = SamplerState.PointWrap;
			device.Indices = mIndexBuffer;
			device.SetVertexBuffer(mVertexBuffer);
			device.Textures[0] = mLaserTexture;

			THGame.mGraphics.SetEffectViewport(effect, camera);
			THGraphics.SetEffectParameter(effect, "LaserTexture", mLaserTexture);
			effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];
			foreach (EffectPass pass in effect.CurrentTechnique.Passes)
			{
				pass.Apply();

				device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, mVertices.Length, 0, mIndices.Length / 3);
			}

			// Unbinding the buffers leaves the device clear for the sprite batch that follows.
			device.Indices = null;
			device.SetVertexBuffer(null);

			// Draw impact sprite
			if (mImpactSprite != null && mShowImpact)
			{
				Effect spriteEffect = THGame.mGame.GetSpriteEffect();
				spriteEffect.CurrentTechnique = spriteEffect.Techniques["TintedAdditiveTechnique"];
				if (mImpactSprite.GetVisible())
				{
					THGame.mGraphics.SetEffectViewport(spriteEffect, camera);
					// The impact sprite is drawn in its own immediate-mode batch with the beam's
					// blend state and the tinted additive technique.
					spriteBatch.Begin(SpriteSortMode.Immediate, mBlendState, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, spriteEffect);
					mImpactSprite.Draw(spriteBatch);
					spriteBatch.End();
				}
			}
			mLastRay = mRay;
			mLastEndPoint = mEndPoint;
		}
	}
}
