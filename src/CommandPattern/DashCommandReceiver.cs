/*
 * Drives a networked player's dash. Input commands call StartDash and FinishDash to switch the
 * dash on and off. While it is on, the owner's FixedUpdate pushes the rigidbody forward, drains
 * stamina and accumulates manaSpent. manaSpent divided by maxStamina is the charge ratio, which
 * ChargeTypeHolder maps to a tier whose maxVelocity caps the speed. The owner streams this ratio
 * through OnPhotonSerializeView so remote copies pick the same tier, and particle state is
 * mirrored with the setPS RPC. Stamina regenerates whenever no dash is draining it and the player
 * is out of water.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using Photon.Pun;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;

namespace CommandPattern
{
   public class DashCommandReceiver : MonoBehaviourPun, IPunObservable
   {
      public float maxStamina = 100f;
      public float dashForceFactor = 26f;
      public float maxDashVelocityMagnitude = 6f;
      public float accelerationOffset = 1.9f;
      public float animationSpeedAddingFactor = .6f;

      public float staminaRegenPerSec = 5f;
      public bool isRegeneratingStamina = true;
      private float currentDashForceFactor;
      private Tween currentDashForceFactorTween;

      [SerializeField]
      private float _manaCostPerSec;
      public float minManaToDash;

      public int dashParticlesNumber = 1;

      public bool isStaminaInfinite;

      internal ChargeTypeHolder chargeType;
      public ParticleSystem dustParticle;
      public ParticleSystem bubbleParticle;
      private float chargeRatio;
      private bool isInWater;
      private bool canDash = true;
      private PlayerManager PM;

      [SerializeField]
      private float _currentStamina;
      public ManaBar manaBar;
      public bool isDashing;
      private Rigidbody target;
      public Animator targetAnimator;
      private float manaSpent;




      /// <summary>
      /// Setting the cost also recomputes the per-step cost: at 33 per second with a fixedDeltaTime
      /// of 0.02, Dash subtracts 0.66 each physics step.
      /// </summary>
      public float manaCostPerSec
      {
         get { return _manaCostPerSec; }
         set
         {
            _manaCostPerSec = value;
            manaCostPerFixedUpdate = _manaCostPerSec * Time.fixedDeltaTime;
         }
      }

      public bool IsInWater
      {
         get
         {
            return isInWater;
         }

         // Changing water state mid-dash re-sends setPS(true) so every client swaps dust for
         // bubbles or back; each receiver picks the effect from its own isInWater value.
         set
         {
            isInWater = value;

            if (isDashing)
               GetComponent<PhotonView>().RPC("setPS", RpcTarget.All, true);

         }
      }






      private float chargedDashTime;

      public float currentStamina
      {
         get
         {
            return _currentStamina;
         }
         // Caps at maxStamina but not at zero. Only the local human player's arrow indicator is
         // refilled, so bots and remote copies skip the UI.
         set
         {
            if (value > maxStamina)
               _currentStamina = maxStamina;
            else
               _currentStamina = value;

            if (!PM.isBot && gameObject.GetPhotonView().IsMine)
               PM.arrowIndicator.Fill(_currentStamina / maxStamina);
         }
      }

      public bool CanDash
      {
         get
         {
            return canDash;
         }
         // Enabling restarts the force ramp from 0 to dashForceFactor over 1 s. Disabling ends any
         // dash, even at maximum charge (no slide starts), and clears the charge.
         set
         {
            canDash = value;
            if (value)
            {
               currentDashForceFactor = 0f;
               currentDashForceFactorTween?.Kill();
               currentDashForceFactorTween = DOTween.To(() => currentDashForceFactor, x => currentDashForceFactor = x, dashForceFactor, 1f);
            }
            else
            {
               chargeType.SetCurrentChargeType(0);
               FinishDash(false, false);
               manaSpent = 0;
            }
         }
      }

      public delegate void DashStateChangedHandler(GameObject source, bool started);
      public event DashStateChangedHandler DashStateChanged;



      private void Awake()
      {
         chargeType = new ChargeTypeHolder();
         manaBar = GameplayCanvasController.Instance.manaBar;
         // Assigned before the first currentStamina write below, because that setter reads PM.
         PM = GetComponent<PlayerManager>();

         // The tier is set to None first so FinishDash stops the dash instead of turning a maximum
         // charge into a slide.
         OnReset += delegate
         {
            chargeType.SetCurrentChargeType(0);
            FinishDash(false, false);
            IsInWater = false;
            currentStamina = maxStamina;
         };
         currentStamina = maxStamina;
         target = GetComponent<Rigidbody>();
         // Computed once here; a later change to Time.fixedDeltaTime reaches it only through the
         // manaCostPerSec setter.
         manaCostPerFixedUpdate = manaCostPerSec * Time.fixedDeltaTime;

      }

      private void OnEnable()
      {
         PhotonNetwork.AddCallbackTarget(this);
      }

      private void OnDisable()
      {
         PhotonNetwork.RemoveCallbackTarget(this);
      }

      /// <summary>
      /// Ends the dash after the given seconds only if the player is no longer over terrain at that
      /// moment.
      /// </summary>
      public IEnumerator FinishDashAfterDelay(float time)
      {
         yield return new WaitForSeconds(time);
         if (!PM.IsOverTerrain)
            FinishDash(false, false);
      }

      /// <summary>
      /// Only the owner computes chargeRatio and moves the body; on remote copies chargeRatio holds
      /// the last value received in OnPhotonSerializeView, so the tier set at the end matches the
      /// owner's. The tier is updated after Dash runs, so LimitDashVelocity in this step uses the
      /// tier chosen in the previous step.
      /// </summary>
      private void FixedUpdate()
      {
         if (photonView.IsMine)
         {
            chargeRatio = GetChargeRatio();

            if (isDashing && canDash)
            {
               if (!PM.isSliding)
               {
                  Dash();
               }
               else
               {
                  SlideDash();
               }
            }

         }

         if (isRegeneratingStamina && !IsInWater)
            RegenStamina();

         chargeType.SetCurrentChargeType(chargeRatio);
      }

      private void Dash()
      {
         // The dash continues only while a full step's cost still leaves stamina above zero.
         // Otherwise it finishes with fromControls true, which FinishDash accepts because this
         // path runs only when not sliding.
         if (currentStamina - manaCostPerFixedUpdate > 0f)
         {
            if (!isStaminaInfinite)
               currentStamina -= manaCostPerFixedUpdate;

            // On land the charge grows by each step's cost; in water it is held at a floor of 20,
            // which with the default maxStamina of 100 is a ratio of 0.2, the Minimal tier.
            if (!IsInWater)
               manaSpent += manaCostPerFixedUpdate;
            else if (manaSpent < 20)
               manaSpent = 20;


            AddForces();
            LimitDashVelocity();
         }
         else
         {
            FinishDash(false, true);
         }
      }

      /// <summary>
      /// Sliding spends no stamina and leaves the charge where it is, only raising it to the floor
      /// of 20.
      /// </summary>
      private void SlideDash()
      {
         if (manaSpent < 20)
            manaSpent = 20;

         AddForces();
         LimitDashVelocity();
      }

      /// <summary>
      /// The ramped factor is scaled by ln(accelerationOffset + ratio × e), so more charge pushes
      /// harder: with offset 1.9, ratio 0 gives ln 1.9 ≈ 0.64 and ratio 0.5 gives ln(1.9 + 1.36) ≈
      /// 1.18. ForceMode.Acceleration ignores the body's mass.
      /// </summary>
      private void AddForces()
      {
         Vector3 force = target.transform.forward * currentDashForceFactor * Mathf.Log(accelerationOffset + ((manaSpent / maxStamina) * 2.7182818285f));
         target.AddForce(force, ForceMode.Acceleration);
      }

      /// <summary>
      /// Called every frame the dash input is held. The first call starts the dash; later calls
      /// only keep shouldBeDashing true, which cancels a pending delayed finish. The dash trigger
      /// fires again when input returns while a released dash is still running.
      /// </summary>
      public void StartDash()
      {
         if (currentStamina > minManaToDash && PM.IsOverTerrain && canDash)
         {
            if (!isDashing)
               ApplyStartDash();

            if (!shouldBeDashing && !PM.isSliding && !IsInWater)
               targetAnimator.SetTrigger("dash");

            shouldBeDashing = true;
         }
      }

      private void ApplyStartDash()
      {
         isDashing = true;

         // The force ramps from 0 to dashForceFactor over one second; any running ramp is killed
         // first so two tweens never write the field.
         currentDashForceFactor = 0f;
         currentDashForceFactorTween?.Kill();
         currentDashForceFactorTween = DOTween.To(() => currentDashForceFactor, x => currentDashForceFactor = x, dashForceFactor, 1f);

         // Regeneration stays off until the dash finishes without turning into a slide.
         isRegeneratingStamina = false;


         // The RPC goes to all clients, and setPS is also called directly here.
         GetComponent<PhotonView>().RPC("setPS", RpcTarget.All, true);
         setPS(true);

         if (PM.isSliding)
            targetAnimator.SetTrigger("slide");
         else if (!IsInWater)
            targetAnimator.SetTrigger("dash");
         else
            targetAnimator.SetFloat("drawnSpeed", 1.75f);

      }

      /// <summary>
      /// fromControls is true for input calls and for running out of stamina; these are ignored
      /// while sliding. Without delay, a dash at the Maximum tier turns into a slide: manaSpent
      /// drops to 30 (ratio 0.3, Medium, at maxStamina 100) and isDashing stays true, so
      /// FixedUpdate continues with SlideDash. Any lower tier stops the dash and restores
      /// regeneration. With delay, the stop is retried after dashFinishDelay.
      /// </summary>
      public void FinishDash(bool withDelay, bool fromControls)
      {
         if ((fromControls && PM.isSliding) || !isDashing)
            return;

         shouldBeDashing = false;

         if (!withDelay)
         {
            if (chargeType.current == chargeType.Maximum)
            {
               manaSpent = 30;
               transform.GetComponent<PlayerManager>().Slide();
            }
            else
            {
               isDashing = false;
               manaSpent = 0;
               if (targetAnimator.gameObject.activeInHierarchy)
                  targetAnimator.SetFloat("runSpeed", 1);

               GetComponent<PhotonView>().RPC("setPS", RpcTarget.All, false);
               isRegeneratingStamina = true;
               if (!IsInWater && PM.IsOverTerrain)
                  targetAnimator.SetTrigger("running");
               else
                  targetAnimator.SetFloat("drawnSpeed", .75f);
            }
         }
         else
         {
            // Restarting the coroutine makes repeated releases wait a full dashFinishDelay from
            // the latest one.
            if (dashFinishCoroutine != null)
            {
               StopCoroutine(dashFinishCoroutine);
            }
            dashFinishCoroutine = StartCoroutine(DelayDashFinish());
         }

      }

      /// <summary>
      /// If StartDash ran during the wait, shouldBeDashing is true again and the dash keeps going.
      /// </summary>
      private IEnumerator DelayDashFinish()
      {
         yield return new WaitForSeconds(dashFinishDelay);
         if (!shouldBeDashing)
            FinishDash(false, false);
      }

      /// <summary>
      /// Scales the velocity down to the tier's cap while keeping its direction.
      /// </summary>
      private void LimitDashVelocity()
      {
         if (target.velocity.magnitude > chargeType.current.maxVelocity)
            target.velocity = target.velocity.normalized * chargeType.current.maxVelocity;
      }

      private void RegenStamina()
      {
         currentStamina = Mathf.Clamp(currentStamina + (staminaRegenPerSec * Time.fixedDeltaTime), 0f, maxStamina);
      }

      /// <summary>
      /// Dust on land, bubbles in water, and both stopped when not dashing; StopEmitting lets live
      /// particles finish instead of clearing them.
      /// </summary>
      [PunRPC]
      void setPS(bool dashing)
      {
         if (dashing && !isInWater)
         {
            bubbleParticle.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            dustParticle.Play();
         }
         else if (dashing && isInWater)
         {
            bubbleParticle.Play();
            dustParticle.Stop(false, ParticleSystemStopBehavior.StopEmitting);
         }
         else
         {
            bubbleParticle.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            dustParticle.Stop(false, ParticleSystemStopBehavior.StopEmitting);
         }
      }

      [PunRPC]
      void PlayDashSound()
      {
         AudioManager.Instance.PlaySISO("RamDash", .25f, gameObject, true);
      }

      [PunRPC]
      void StopDashSound()
      {
         AudioManager.Instance.StopSISO("RamDash", name);
      }



      public float GetCurrentStaminaRatio()
      {
         return currentStamina / maxStamina;
      }

      public float GetChargeRatio()
      {
         return manaSpent / maxStamina;
      }

      /// <summary>
      /// Current tier's cap relative to the Maximum tier's: Medium gives 3.2 / 4 = 0.8, None gives
      /// 0.
      /// </summary>
      public float GetCurrentToMaxSpeedRatio()
      {
         return chargeType.current.maxVelocity / chargeType.Maximum.maxVelocity;
      }

      /// <summary>
      /// The owner sends its charge ratio on each serialization; remote copies store it for
      /// FixedUpdate to turn into a tier.
      /// </summary>
      public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
      {
         if (stream.IsWriting)
         {
            stream.SendNext(chargeRatio);
         }
         else
         {
            chargeRatio = (float)stream.ReceiveNext();

         }
      }

      /// <summary>
      /// Holds one shared instance per tier, so tiers compare by reference, and raises
      /// onChargeTypeChanged only when the tier changes. current starts as a separate zero
      /// instance, so the first call always raises the event.
      /// </summary>
      internal class ChargeTypeHolder
      {
         public delegate void ChargeTypeChanged(ChargeType type);

         public event ChargeTypeChanged onChargeTypeChanged;

         public ChargeType None = new ChargeType(0f, 13);

         public ChargeType Minimal = new ChargeType(2.4f, 20);
         public ChargeType Medium = new ChargeType(3.2f, 26);
         public ChargeType Maximum = new ChargeType(4f, 32);

         public ChargeType current = new ChargeType(0f, 0);

         public void SetCurrentChargeType(float chargeRatio)
         {
            var target = GetChargeType(chargeRatio);

            if (current != target)
            {
               current = target;
               if (onChargeTypeChanged != null)
                  onChargeTypeChanged(current);
            }
         }

         /// <summary>
         /// Thresholds include their upper bound: 0.25 is Minimal, 0.5 is Medium, anything above
         /// 0.5 is Maximum. A negative ratio yields null.
         /// </summary>
         private ChargeType GetChargeType(float chargeRatio)
         {
            if (chargeRatio < 0)
               return null;
            else if (chargeRatio == 0)
               return None;
            else if (chargeRatio <= .25f)
               return Minimal;
            else if (chargeRatio <= .5f)
               return Medium;
            else
               return Maximum;
         }
      }

      internal class ChargeType
      {
         public float maxVelocity;
         public float hitForceFactor;
         internal ChargeType(float _maxVelocity, float _hitForceFactor)
         {
            maxVelocity = _maxVelocity;
            hitForceFactor = _hitForceFactor;
         }
      }

      public float timeNeededToChargeDashWhileSliding = 1.5f;

      /// <summary>
      /// Seconds a delayed FinishDash waits before stopping the dash.
      /// </summary>
      public float dashFinishDelay = .5f;
      public UnityAction OnReset;
      /// <summary>
      /// Set while dash input is held and cleared by FinishDash; DelayDashFinish checks it to
      /// decide whether the stop still applies.
      /// </summary>
      private bool shouldBeDashing;
      private Coroutine dashFinishCoroutine;
      private float manaCostPerFixedUpdate;
      private bool isChargingDash;
   }
}
