/*
 * Resolves bumps between players in a networked match. The owner of a player whose trigger touches
 * another player sends a collision RPC to both players, and each player's owner then applies its
 * own bounce. A bounce records who last touched this player, crediting a third player when the hit
 * was a ricochet, and shakes the local camera. If the other player was facing this one, it also
 * pushes this player away with a force scaled by the other's dash charge and by power-ups. A
 * per-player history blocks repeat bounces from the same player for a short delay, and a timer
 * clears the last contact after a set period.
 */
using System.Collections;
using System.Collections.Generic;
using EZCameraShake;
using Photon.Pun;
using UnityEngine;

/// <summary>
///     Class which applies the bounce effect when another player has collided
/// </summary>
public class PlayerCollisionHandler : MonoBehaviourPun
{
    
    /// <summary>
    /// Factor applied to the incoming force when only the colliding player is invulnerable.
    /// </summary>
    public float invulnerableForceMultiplier = 1.3f;
    /// <summary>
    /// View IDs of players that bounced this one within the last samePlayerCollisionDelay seconds;
    /// an ID listed here is ignored by ApplyBounce.
    /// </summary>
    public List<int> recentlyCollidedPlayers;
    /// <summary>
    /// A push is applied only if the angle between the colliding player's forward and the line from
    /// it to this player is below this, so with 90 the other player must be facing at least partly
    /// toward this one.
    /// </summary>
    public float maxAngleOfCollision = 90.0f;
    public float bulletTimeMaxCollisionAngle = 15.0f;

    /// <summary>
    /// Seconds an ID stays in recentlyCollidedPlayers.
    /// </summary>
    public float samePlayerCollisionDelay = 0.4f;
    private PlayerManager lastPlayerContact;
    /// <summary>
    /// Seconds after the last assignment of LastPlayerContact before it is cleared to null.
    /// </summary>
    public float lastPlayerContactPeriod = 6.0f;
    
    private GameObject hitParticleSystem;

    private PlayerManager playerManager;
    private PhotonTransformView photonTransformView;
    private Rigidbody rigidbody;
    private Coroutine lastCollisionContactCoroutine;

    /// <summary>
    /// Counts up from zero at each new contact; HasRecentlyCollided compares it with 0.5 s.
    /// </summary>
    private float timeSinceLastContact;
    public bool ricochetedContact;
    public bool shitContact;
    public bool hidingContact;

    private GameObject ramPsPrefab;

    private void Start()
    {
        playerManager = GetComponent<PlayerManager>();
        photonTransformView = GetComponent<PhotonTransformView>();
        rigidbody = GetComponent<Rigidbody>();
        recentlyCollidedPlayers = new List<int>();

        // Needs the local player's PlayerManager to exist before this Start runs.
        hitParticleSystem = 
            PlayerManager.LocalPlayerManagerInstance.HitParticleSystem;
        
        // The prefab spawned at the contact point in ApplyBounce.
        ramPsPrefab = Resources.Load("RamHitParticleSystem") as GameObject;

    }

    public PlayerManager LastPlayerContact
    {
        get => lastPlayerContact;
        // Each assignment stops the running timer and starts a new one. Without the stop, an older
        // timer would keep adding to the shared timeSinceLastContact and clear the newer contact
        // early.
        set
        {
            lastPlayerContact = value;
            
            if (this.lastCollisionContactCoroutine != null)
            {
                StopCoroutine(this.lastCollisionContactCoroutine);
            }

            this.lastCollisionContactCoroutine = StartCoroutine(SetLastCollisionTimer());
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (GameplayController.Instance.gameState == GameplayController.GameState.GameRunning)
        {
            // Only the owner reports the touch, so the RPCs go out once per trigger event on that
            // side; a bounce from the other player's own trigger is filtered by the collision
            // history.
            if (photonView.IsMine && other.tag == "Player" && !playerManager.dashCommandReceiver.IsInWater)
            {
                int _otherPlayerViewID = other.gameObject.GetPhotonView().ViewID;
                // The first message marks this player as the one that started the hit, so only its
                // owner spawns the effect and plays the sound.
                photonView.RPC("CollisionMessage", RpcTarget.AllViaServer, photonView.ViewID, _otherPlayerViewID, true);
                other.gameObject.GetPhotonView().RPC("CollisionMessage", RpcTarget.AllViaServer, _otherPlayerViewID, photonView.ViewID, false);
            }          
        }
    }

    [PunRPC]
    private void CollisionMessage(int targetViewID, int collidingPlayerViewID, bool originalHit)
    {
        // The RPC reaches every client, but only the owner of this player moves it.
        if (photonView.IsMine)
        {
            ApplyBounce(collidingPlayerViewID, originalHit);
        }
    }

    private void ApplyBounce(int collidingPlayerViewID, bool originalHit)
    {
        if (!recentlyCollidedPlayers.Contains(collidingPlayerViewID)){

            // Looks the other player up by view ID; the ID must be registered in the game model's
            // players.
            PlayerManager _collidingPlayer = GameplayController.Instance.gameModel.players[collidingPlayerViewID];
            Vector3 _bounceDirection = CalculateBounceDirection(_collidingPlayer.gameObject);
            
            ControlAdditionalParameters(_collidingPlayer);
            
            if (originalHit) {
                // Spawns the ram effect halfway between the two players, oriented from this player
                // toward the other.
                Instantiate(ramPsPrefab, (transform.position + _collidingPlayer.transform.position) / 2, Quaternion.LookRotation(_collidingPlayer.transform.position - this.transform.position));
                photonView.RPC("PlaySound", RpcTarget.AllViaServer, "PvpHit", 1f, transform.name, false);
            }
            
            // Example: this player at (0,0,0), other at (2,0,0) facing -x gives an angle of 0, so
            // a push follows; facing +x gives 180, so none.
            float _angle = Vector3.Angle(transform.position - _collidingPlayer.transform.position, _collidingPlayer.transform.forward);
            if (_angle < maxAngleOfCollision)
            {
                Vector3 _bounceForce = CalculateBounceForce(_bounceDirection,_collidingPlayer);
                // A zero force, from ResolveInvulnerability, skips both the push and the blink.
                if (_bounceForce != Vector3.zero) {
                    StartCoroutine(ApplyBounceForce(_bounceForce));
                    photonView.RPC("RamBlink", RpcTarget.AllViaServer);
                }
                HandleMapPvpCollisionMechanics();
            }

            recentlyCollidedPlayers.Add(collidingPlayerViewID);
            // Every entry waits the same delay and entries are appended in time order, so each
            // coroutine removing index 0 removes its own entry.
            StartCoroutine(ManageCollisionHistory(Time.time + this.samePlayerCollisionDelay));
        }
    }

    private void ControlAdditionalParameters(PlayerManager collidingPlayer)
    {
        PlayerCollisionHandler _collidingPlayerHandler = collidingPlayer.playerCollisionHandler;
                
        // If the other player was itself hit by a third player under 0.5 s ago, that third player
        // is credited as this player's last contact.
        if (_collidingPlayerHandler.HasRecentlyCollided() && _collidingPlayerHandler.LastPlayerContact != null && _collidingPlayerHandler.LastPlayerContact != playerManager)
        {
            this.LastPlayerContact = _collidingPlayerHandler.LastPlayerContact;
            this.ricochetedContact = true;
        }
        else
        {
            this.LastPlayerContact = collidingPlayer;
            this.ricochetedContact = false;
        }

        if (this.LastPlayerContact != null)
        {
            this.hidingContact = collidingPlayer.InBush;
            this.shitContact = collidingPlayer.isSliding && SceneController.Instance.activeScene == SceneController.GameScenes.DesertMap;
        }

        if (!playerManager.isBot)
        {
            // The shake is stronger when either player hit at maximum dash charge; bots never
            // shake the camera.
            if (collidingPlayer.dashCommandReceiver.chargeType.current == collidingPlayer.dashCommandReceiver.chargeType.Maximum ||
                playerManager.dashCommandReceiver.chargeType.current == playerManager.dashCommandReceiver.chargeType.Maximum)
            {
                CameraShaker.Instance.ShakeOnce(9.5f, 7.5f, 0.05f, 0.25f);
            }
            else
            {
                CameraShaker.Instance.ShakeOnce(7.5f, 5.5f, 0.05f, 0.25f);
            }
        }
    }
            

        private Vector3 CalculateBounceDirection(GameObject otherPlayer)
        {
            // The normal points from the other player toward this one.
            var _collisionNormal = Vector3.Normalize(this.transform.position - otherPlayer.transform.position);
            // Reflecting -n about n gives n again, so the bounce always points away from the other
            // player; for this at (0,0,0) and other at (2,0,0) it is (-1,0,0).
            return Vector3.Reflect(-_collisionNormal, _collisionNormal).normalized;
        }

        private Vector3 CalculateBounceForce(Vector3 bounceDirection, PlayerManager collidingPlayer)
        {
            Vector3 _bounceForce = bounceDirection;
            _bounceForce *= collidingPlayer.dashCommandReceiver.chargeType.current.hitForceFactor;
            
            // Bots in single-player quick play are knocked 1.7 times as far.
            if (MatchMaker.Instance.CurrentMode == MatchMaker.GameMode.SinglePlayerQuickPlay && playerManager.isBot)
            {
                _bounceForce *= 1.7f;
            }
            
            HandlePowerUps(collidingPlayer, ref _bounceForce);
            return _bounceForce;
        }

        private IEnumerator ApplyBounceForce(Vector3 force)
        {
            // Movement and dashing are locked for 1.25 s so player input does not cancel the
            // knockback.
            playerManager.StopAndLerpMovementBack(1.25f);
            this.playerManager.DashLock(1.25f);
            rigidbody.velocity = Vector3.zero;
            rigidbody.angularVelocity = Vector3.zero;
            // Adds lift equal to half the horizontal magnitude: (4,0,0) becomes (4,2,0).
            force += new Vector3(0,(Mathf.Abs(force.x) + Mathf.Abs(force.z)) / 2, 0);
            int _times = 5;
            for (int _i = _times; _i > 0; _i--)
            {
                // The force is spread over five physics steps, here (0.8,0.4,0) each, as velocity
                // changes that ignore mass.
                this.rigidbody.AddForce(force/_times, ForceMode.VelocityChange);
                yield return new WaitForFixedUpdate();
            }
        }

        private IEnumerator ManageCollisionHistory(float removeTime)
        {
            while (Time.time < removeTime){
                yield return null;
            }

            recentlyCollidedPlayers.RemoveAt(0);
        }

        private IEnumerator SetLastCollisionTimer()
        {
            this.timeSinceLastContact = 0.0f;
            while (timeSinceLastContact < this.lastPlayerContactPeriod)
            {
                timeSinceLastContact += Time.deltaTime;
                yield return null;
            }

            // Writes the field directly, so no new timer starts.
            lastPlayerContact = null;
        }

        private void HandleMapPvpCollisionMechanics()
        {
        }
        
        public bool HasRecentlyCollided()
        {
            // At zero before any contact this is true, which is why callers also check
            // LastPlayerContact for null.
            return this.timeSinceLastContact < 0.5f;
        }

        /// <summary>
        ///     This method manages dash logic when the player has some power-up enabled
        ///         1. Scales the incoming dash force depending on invulnerability power-ups
        ///         2. Removes an active trap debuff
        /// </summary>
        /// <param name="collidingPlayer">Player that hits another player</param>
        /// <param name="force">The dash force that is applied to him</param>
        private void HandlePowerUps(PlayerManager collidingPlayer, ref Vector3 force)
        {
            ResolveInvulnerability(collidingPlayer,ref force);
            ResolveTrap();
        }

        private void ResolveInvulnerability(PlayerManager collidingPlayer, ref Vector3 force)
        {
            bool collidingPlayerHasInvulnerability = collidingPlayer.powerUpManager.ActivePowerUp is InvulnerablePowerUp;
            bool thisPlayerHasInvulnerability = this.playerManager.powerUpManager.ActivePowerUp is InvulnerablePowerUp;
            
            
            if (thisPlayerHasInvulnerability)
            {
                // When this player is invulnerable, a maximum-charge hit is halved and a
                // medium-charge hit cut to a third.
                if (collidingPlayer.dashCommandReceiver.chargeType.current == collidingPlayer.dashCommandReceiver.chargeType.Maximum)
                {
                    force /= 2f;
                }
                else if (collidingPlayer.dashCommandReceiver.chargeType.current == collidingPlayer.dashCommandReceiver.chargeType.Medium)
                {
                    force /= 3f;
                }
                else if (!collidingPlayerHasInvulnerability)
                {
                    // A weaker hit from a player without invulnerability is removed; if both are
                    // invulnerable such a hit is left unchanged.
                    force *= 0f;
                }
            }
            else if (collidingPlayerHasInvulnerability)
            {
                force *= invulnerableForceMultiplier;
            }
        }

        private void ResolveTrap()
        {
            if (playerManager.powerUpManager.ActivePowerUp is TrapDebuff)
            {
                // Being bounced removes an active trap debuff from this player.
                playerManager.powerUpManager.Deactivate();
            }
        }
}
