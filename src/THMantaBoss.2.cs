/*
 * A boss that the keyboard steers directly while the gameplay Trace is driven by a scripted
 * THInput of its own. Each update reads movement keys, clamps a base position to a room region,
 * adds a wave offset and fires two weapons on their own cooldowns. UpdateTrace then builds the
 * Trace's inputs: it patrols a second region, fires at a fixed period and presses Up when it is
 * under the boss. OnRoomActivate must run before updates because it loads both regions and
 * installs the override input, and Die removes that override and pushes a dream state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using WelveRex;
using Microsoft.Xna.Framework.Input;

namespace WelveRex {
  [THFactory(typeof(THMantaBoss))]
  internal class THMantaBoss : THBoss {
    
    #region Static Attributes
    /// <summary>
    /// These values feed ComputeWaveMotion; Y cycles twice as often per beat as X (1 against 0.5),
    /// and both use the same amplitude of 8.
    /// </summary>
    private static float WAVE_AMPLITUDE_Y = 8;

    private static float WAVE_PER_BEAT_Y = 1f;

    private static float WAVE_AMPLITUDE_X = 8f;

    private static float WAVE_PER_BEAT_X = 0.5f;
    #endregion

    private const float SPEED = 1.5f;

    public float mElapsedFrames;

    /// <summary>
    /// The base position that input steers and the clamp holds inside mMovementBounds; the drawn
    /// mPosition is this plus the wave offset.
    /// </summary>
    private Vector2 mGeneralPosition;

    private THWeapon mAuxWeapon;

    private THWeapon mBombWeapon;

    /// <summary>
    /// Both cooldowns count down in frames and are held at zero until the matching action fires.
    /// </summary>
    private float mAuxCooldown;

    private float mBombCooldown;

    private THMantaBossState mState;

    private RectangleF mMovementBounds;

    private THInput mTraceInput;

    private RectangleF mTraceBounds;

    private THTrace mTrace;
    
    /// <summary>
    /// The Trace's patrol direction, flipped in UpdateTrace at the edges of mTraceBounds.
    /// </summary>
    private THFacingDirs mTraceMovingDir = THFacingDirs.Left;
    private const float TRACE_ROF = 16;
    private float mTraceFireTicks = TRACE_ROF;

    /// <summary>
    /// The movement decision is remade every 10 frames, and mTraceMovementAction is held in
    /// between.
    /// </summary>
    private const float TRACE_REACTION_TIME = 10;
    private float mTraceReactionTimeTicks = TRACE_REACTION_TIME;
    private THInputActions mTraceMovementAction;


    /// <summary>
    /// Bounds start empty until OnRoomActivate fills them from the room.
    /// </summary>
    public THMantaBoss(ContentManager content, THCreatureData creatureData, Vector2 position):base(content, creatureData, position) {
      SwitchToHoverState();
      mGeneralPosition = position;
      mSprite.SetPosition(position);
      mFacing = THFacingDirs.Left;
      mAuxWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("MantaBullet1");
      mBombWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("MantaBomb");
      //gestionamos el trace
      mTrace = THGame.GetGameplay().GetTrace();
      // A separate input object that becomes the Trace's input source once OnRoomActivate installs
      // it.
      mTraceInput = new THInput(THGame.mGame.GetSettingsData());
    }

    public static void AddToFactory(){
      THCreatureFactory.AddDelegate("MantaBoss", new THCreatureCreationDelegate(THMantaBoss.Create));
    }

    /// <summary>
    /// Returns null when the save marks this map object completed, so a defeated boss is not
    /// spawned again.
    /// </summary>
    public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV) {
      if (!THGame.mGame.GetCurrentSave().IsCompleted(mapObject.mName)) {
        return new THMantaBoss(content, creatureData, position);
      } else {
        return null;
      }
    }
    
    public override void OnRoomActivate() {
      base.OnRoomActivate();
      THRoom currentRoom = THGame.GetGameplay().GetCurrentRoom();
      List<THGenericRegion> bounds = currentRoom.GetGenericRegionsMatching("MantaBounds");
      // Only the first matching region is used, so the room needs at least one "MantaBounds" and
      // one "TraceBounds" region, or the [0] index throws.
      this.mMovementBounds = bounds[0].GetBounds().CreateBoundingRect();
      
      List<THGenericRegion> bounds1 = currentRoom.GetGenericRegionsMatching("TraceBounds");
      this.mTraceBounds = bounds1[0].GetBounds().CreateBoundingRect();
      
      THGame.mGame.GetCurrentSave().SetCurrentWeapon("DataDisruptor");
      mTrace.SetCurrentWeapon("DataDisruptor");
      mTrace.SetInputOverride(mTraceInput);
    }
    
    
    internal void SwitchToHoverState() {
      mState = THMantaBossState.HOVER;
      mSprite.PlayAnimation("MantaBossFrontIdle", true);
      mSprite.SetLockToBeat(true);
    }

    internal void SwitchToBombingState(float damageAmount) {
      GetAdditionalSound("Roar2").Play();
      mState = THMantaBossState.BOMBING;
      mSprite.PlayAnimation("MantaBossSideIdle", true);
    }

    protected override void UpdateInternal(float elapsedFrames) {
      if (mIsAlive && !mIsDying) {
        switch (mState) {
          case THMantaBossState.HOVER:
            break;
          case THMantaBossState.BOMBING:
            break;
        }
        //agregamos la funcionalidad del teclado para el movimiento de la manta.
        THInput input = THGame.mGame.mInput;
        // Velocity is rebuilt each frame from keys alone. Opposite keys cancel, and a diagonal
        // gives (1,1) without normalising.
        mVelocity = Vector2.Zero;

        if (input.ActionDown(THInputActions.Up)) {
          mVelocity.Y -= 1;
        }
        if (input.ActionDown(THInputActions.Down)) {
          mVelocity.Y += 1;
        }
        if (input.ActionDown(THInputActions.Left)) {
          mVelocity.X -= 1;
        }
        if (input.ActionDown(THInputActions.Right)) {
          mVelocity.X += 1;
        }
        
        // Each held axis moves one unit per frame, so with Right held and elapsedFrames 2, X grows
        // by 2 before the clamp.
        mGeneralPosition += mVelocity * (elapsedFrames);
        mGeneralPosition.X = MathHelper.Clamp(mGeneralPosition.X, mMovementBounds.X, mMovementBounds.Right);
        mGeneralPosition.Y = MathHelper.Clamp(mGeneralPosition.Y, mMovementBounds.Y, mMovementBounds.Bottom);

        // The running frame count is the phase of the wave.
        this.mElapsedFrames += elapsedFrames;
        mPosition = mGeneralPosition + ComputeWaveMotion(mElapsedFrames, 0, WAVE_PER_BEAT_X, WAVE_PER_BEAT_Y, WAVE_AMPLITUDE_X,
                     WAVE_AMPLITUDE_Y);

        //Fires if needed
        mAuxCooldown -= elapsedFrames;
        // Clamping to zero stops waiting time from banking extra shots.
        if (mAuxCooldown <= 0) {
          mAuxCooldown = 0;
          if (input.ActionDepressed(THInputActions.Fire)) {
            // Two shots angled at 110 and 70 degrees sit on either side of the bomb's 90, and one
            // cooldown covers the pair.
            mAuxWeapon.Fire(this, "Muzzle1", this.mAllegiance, MathHelper.ToRadians(110));
            mAuxWeapon.Fire(this, "Muzzle2", this.mAllegiance, MathHelper.ToRadians(70));
            mAuxCooldown = mAuxWeapon.GetCoolDown();
          }
        }

        mBombCooldown -= elapsedFrames;
        if (mBombCooldown <= 0) {
          mBombCooldown = 0;
          if (input.ActionDepressed(THInputActions.Drone)) {
            mBombWeapon.Fire(this, "Muzzle3", this.mAllegiance, MathHelper.ToRadians(90));
            mBombCooldown = mBombWeapon.GetCoolDown();
   
          }
        }
        UpdateTrace(elapsedFrames);
      }
      
      // The base update runs whether or not the boss is alive.
      base.UpdateInternal(elapsedFrames);
    }
    internal void UpdateTrace(float elapsedFrames) {
      
      //Actualizar la posición del Trace
      
      mTraceInput.CopyCurrentToLast();

      // The turn is checked before this frame's movement, so the Trace can pass an edge slightly
      // before it reverses.
      if (mTraceMovingDir == THFacingDirs.Left) {
        if (mTrace.GetPosition().X < mTraceBounds.X) {
          mTraceMovingDir = THFacingDirs.Right;
        }
      } else {
        if (mTrace.GetPosition().X >= mTraceBounds.Right) {
          mTraceMovingDir = THFacingDirs.Left;
        }
      }
      //Funcionalidad para que se dispare cada cierto tiempo
      mTraceFireTicks -= elapsedFrames;
      // Adding the period back keeps leftover time: with elapsedFrames 3, ticks run 16, 13 … 1,
      // -2, then 14.
      if (mTraceFireTicks <= 0) {
        mTraceFireTicks += TRACE_ROF;
        mTraceInput.SetActionDown(THInputActions.Fire);
      }
      THCollidable bounds = GetWorldCollisionBounds();
      
      //Funcionalidad para que el trace mueva también
      mTraceReactionTimeTicks -= elapsedFrames;
      if (mTraceReactionTimeTicks <= 0) {
        mTraceReactionTimeTicks = TRACE_REACTION_TIME;
        // When the Trace's X is inside the boss's collision span it only presses Up. Otherwise the
        // patrol direction is OR-combined with Up, so the actions are used as flags.
        if (mTrace.GetPosition().X >= bounds.GetLeft() && mTrace.GetPosition().X < bounds.GetRight()) {
          mTraceMovementAction = THInputActions.Up;
        } else {
          if (mTraceMovingDir == THFacingDirs.Left) {
            mTraceMovementAction = THInputActions.Left;
          } else if (mTraceMovingDir == THFacingDirs.Right) {
            mTraceMovementAction = THInputActions.Right;
          }
          mTraceMovementAction |= THInputActions.Up;
        }
      }
      // The held movement action is reapplied every frame, not only when a decision is made.
      mTraceInput.SetActionDown(mTraceMovementAction);
    }
    
    public override void BeginDeath() {
      base.BeginDeath();
      // The scripted input is cleared when death begins, before Die hands control back.
      mTraceInput.Clear();
    }

    public override void Die() {
      base.Die();

      //Notificar cambios
      if (!THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Hallucination)) {
        THGame.mGame.GetTrophyManager().Unlock(THTrophies.Hallucination);
      }
      THGame.mGame.GetCurrentSave().AddSpeedrunCheckpoint(this.mCreatureData.mName);
      
      // Cambiar input al Trace
      mTrace.SetInputOverride(null);
      THGame.GetGameplay().GetStateManager().AddState(new THDreamState(THGame.GetGameplay().GetCurrentRoom(), mTrace));
    }

    public override void Draw(SpriteBatch spriteBatch, THCamera camera, Effect effect) {
      if (mIsAlive && mSprite.GetVisible()) {
        //Da efecto de distorsión cuando recibe disparos
        float hitPercent = 1f - ((float)mHitPoints / (float)mMaxHitPoints);
        hitPercent = MathHelper.Clamp(hitPercent, 0f, 1f);
        // 20 flash frames give 0.75. While dying, ticks at half the duration give (1-0.5)² = 0.25,
        // times 0.75 = 0.1875, and the larger of the two values wins.
        float num = mDamageFlashFrames * 0.75f / 20f;
        if (IsDying() && mCreatureData.mDeathDuration > 0f) {
          float elapsed = 1f - (mDeathTicks / mCreatureData.mDeathDuration);
          elapsed = (float)Math.Pow(elapsed, 2f);
          num = MathHelper.Max(num, elapsed * 0.75f);
        }
        //Establece los efectos gráficos compatibles con el shader del juego que le añade warping y distorsión.
        if (mDamageFlashFrames > 0f || IsDying()) {
          effect.CurrentTechnique = effect.Techniques["DamageTechnique"];
        } else {
          effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];
        }

        // The distortion strength goes in X and the health lost in Y.
        THGraphics.SetEffectParameter(effect, "Static_Heat_Glitch_W", new Vector4(num, hitPercent, 0.0f, 0.0f));

        //Procede a configurar el modo de dibujado del sprite
        spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointWrap,
                          DepthStencilState.None, RasterizerState.CullNone, effect);
        foreach(EffectPass pass in effect.CurrentTechnique.Passes) {
          mSprite.Draw(spriteBatch);
          pass.Apply();
        }
        spriteBatch.End();
      }
    }
  }
}
