/*
 * Activate ends whatever is active, builds the effect for the given name and applies it to the
 * PlayerManager that Awake found on the same GameObject. It then starts a coroutine that calls
 * Deactivate once the effect's duration has passed. Deactivate is the one exit path, whether the
 * coroutine, a new Activate or an outside caller reaches it.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Holds a player's one active power-up or debuff and ends it after its duration; the local
/// player's remaining time shows on the HUD's PowerUpTimer.
/// </summary>
public class PowerUpManager : MonoBehaviour
{
    public MaskController blindMask;

    public PowerUp ActivePowerUp { get; private set; }

    private PlayerManager playerManager;
    private PowerUpTimer timer;
    private Coroutine expiry;

    private void Awake()
    {
        playerManager = GetComponent<PlayerManager>();
    }

    /// <summary>
    /// Replaces any active one.
    /// </summary>
    public void Activate(string powerUpName)
    {
        Deactivate();

        switch (powerUpName)
        {
            case "Invulnerable": ActivePowerUp = new InvulnerablePowerUp(); break;
            case "InfiniteStamina": ActivePowerUp = new InfiniteStaminaPowerUp(); break;
            case "QuickTurning": ActivePowerUp = new QuickTurningPowerUp(); break;
            case "ControlSwap": ActivePowerUp = new ControlSwapDebuff(); break;
            case "Blind": ActivePowerUp = new BlindDebuff(); break;
            case "TrapDebuff": ActivePowerUp = new TrapDebuff(); break;
        }

        ActivePowerUp.Apply(playerManager);
        // The handle is kept so that an early Deactivate can stop this pending expiry; otherwise
        // the expiry could end a later effect.
        expiry = StartCoroutine(DeactivateAfter(ActivePowerUp.duration));

        // Only the local player's manager drives the HUD. For other players timer stays null, so
        // Deactivate skips it.
        if (playerManager == PlayerManager.LocalPlayerManagerInstance)
        {
            // FindObjectsOfTypeAll also returns inactive objects, so the timer is found even while
            // it is hidden; the first result is used.
            timer = Resources.FindObjectsOfTypeAll<PowerUpTimer>()[0];
            timer.gameObject.SetActive(true);
            timer.ResetTimer(ActivePowerUp.duration);
        }
    }

    public void Deactivate()
    {
        if (ActivePowerUp == null)
        {
            return;
        }

        StopCoroutine(expiry);
        PowerUp ended = ActivePowerUp;
        // The property is cleared before Remove, so any Deactivate reached again during Remove
        // returns at the null check and the effect is never removed twice.
        ActivePowerUp = null;
        ended.Remove(playerManager);

        if (timer != null)
        {
            timer.StopTimer();
        }
    }

    private IEnumerator DeactivateAfter(float duration)
    {
        yield return new WaitForSeconds(duration);
        Deactivate();
    }
}
