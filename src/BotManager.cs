using UnityEngine;

/// <summary>
/// The bot's driver on its owner (the master): it steers along the navmesh path toward the nearest
/// living player and dashes while that player is close ahead. It does nothing while disabled or
/// while the bot's movement is locked.
/// </summary>
public class BotManager : MonoBehaviour
{
    public float dashDistance = 3f;
    // Degrees either side of the bot's facing.
    public float dashAngle = 20f;

    private PlayerManager playerManager;
    private MoveTo moveTo;

    private void Awake()
    {
        playerManager = GetComponent<PlayerManager>();
        moveTo = GetComponent<MoveTo>();
    }

    private void Update()
    {
        if (!playerManager.photonView.IsMine)
            return;

        PlayerManager target = null;
        if (playerManager.canMove && playerManager.playerState != PlayerManager.PlayerState.isDead
            && GameplayController.Instance.gameState == GameplayController.GameState.GameRunning)
        {
            target = FindNearestPlayer();
        }

        if (target == null)
        {
            playerManager.dashCommandReceiver.FinishDash(false, true);
            return;
        }

        moveTo.CalculatePath(target.transform, target.transform.position.y < transform.position.y - 0.5f);
        moveTo.TurnTowardsPath();

        Vector3 toTarget = target.transform.position - transform.position;
        if (toTarget.magnitude < dashDistance && Vector3.Angle(transform.forward, toTarget) < dashAngle)
            playerManager.dashCommandReceiver.StartDash();
        else
            playerManager.dashCommandReceiver.FinishDash(false, true);
    }

    private PlayerManager FindNearestPlayer()
    {
        PlayerManager nearest = null;
        float nearestDistance = float.MaxValue;
        foreach (PlayerManager player in GameplayController.Instance.gameModel.playersList)
        {
            if (player == null || player == playerManager || player.playerState == PlayerManager.PlayerState.isDead)
                continue;

            float distance = Vector3.Distance(transform.position, player.transform.position);
            if (distance < nearestDistance)
            {
                nearest = player;
                nearestDistance = distance;
            }
        }
        return nearest;
    }
}
