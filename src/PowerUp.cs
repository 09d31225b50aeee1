using CommandPattern;

/// <summary>
/// A timed effect on one player, started and ended by its PowerUpManager.
/// </summary>
public abstract class PowerUp
{
    public abstract float duration { get; }

    public virtual void Apply(PlayerManager player) { }

    public virtual void Remove(PlayerManager player) { }
}

/// <summary>
/// Rams barely move this player (see PlayerCollisionHandler.ResolveInvulnerability).
/// </summary>
public class InvulnerablePowerUp : PowerUp
{
    public override float duration => 10f;
}

public class InfiniteStaminaPowerUp : PowerUp
{
    public override float duration => 10f;

    public override void Apply(PlayerManager player) => player.dashCommandReceiver.isStaminaInfinite = true;

    public override void Remove(PlayerManager player) => player.dashCommandReceiver.isStaminaInfinite = false;
}

/// <summary>
/// Turning twice as fast.
/// </summary>
public class QuickTurningPowerUp : PowerUp
{
    public override float duration => 10f;

    public override void Apply(PlayerManager player) => player.rotationSpeed *= 2f;

    public override void Remove(PlayerManager player) => player.rotationSpeed /= 2f;
}

/// <summary>
/// Left and right controls trade places; swapping again restores them.
/// </summary>
public class ControlSwapDebuff : PowerUp
{
    public override float duration => 7f;

    public override void Apply(PlayerManager player) => Swap(player);

    public override void Remove(PlayerManager player) => Swap(player);

    private static void Swap(PlayerManager player)
    {
        if (!player.isBot)
        {
            player.GetComponent<InputHandler>().SwapButtons();
        }
    }
}

/// <summary>
/// The player's mask closes over the view until the debuff ends.
/// </summary>
public class BlindDebuff : PowerUp
{
    public override float duration => 7f;

    public override void Apply(PlayerManager player)
    {
        if (!player.isBot)
        {
            player.powerUpManager.blindMask.gameObject.SetActive(true);
        }
    }

    public override void Remove(PlayerManager player)
    {
        if (!player.isBot)
        {
            player.powerUpManager.blindMask.Disable();
        }
    }
}

/// <summary>
/// Caught in a trap: no running, turning or dashing until it ends or the player is rammed free.
/// TrapCollectible stops the ram and locks a human's input.
/// </summary>
public class TrapDebuff : PowerUp
{
    public override float duration => 3f;

    public override void Apply(PlayerManager player) => player.LockMovement();

    public override void Remove(PlayerManager player)
    {
        player.UnlockMovement();
        player.StopAndLerpMovementBack(1f);
        if (!player.isBot)
        {
            player.GetComponent<InputHandler>().isUnlocked = true;
        }
    }
}
