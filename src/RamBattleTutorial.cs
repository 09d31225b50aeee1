/*
 * A battle lesson against a bot. Setup adds the bot with its AI disabled, its movement locked and
 * its mass set to 50. Starting the lesson unlocks the bot and enables its BotManager. When the bot
 * dies, its networked object is destroyed and the player is asked to fight again: yes runs setup
 * and start again and respawns the player, and no passes the test.
 */
using UnityEngine;
using Photon.Pun;

public class RamBattleTutorial : Lesson
{
    private PlayerManager bot;

    public override void SetupLesson()
    {
        base.SetupLesson();

        bot = GameplayController.Instance.AddBot(false, 2).GetComponent<PlayerManager>();
        bot.OnPlayerDied.AddListener(HandleBotKilling);
        bot.GetComponent<BotManager>().enabled = false;
        bot.LockMovement();
        bot.GetComponent<Rigidbody>().mass = 50f;
    }

    private void Update()
    {
        if (bot != null)
        {
            // Cleared on every frame so the bot can ram only by moving and never by dashing.
            bot.dashCommandReceiver.CanDash = false;
        }
    }

    public override void StartLesson()
    {
        base.StartLesson();
        bot.UnlockMovement();
        bot.GetComponent<BotManager>().enabled = true;
    }

    public override void EndLesson()
    {
        base.EndLesson();
    }

    private void HandleBotKilling()
    {
        PhotonNetwork.Destroy(bot.photonView);
        Destroy(bot);
        LockMovement();
        DialogCanvasController.Instance.RequestConfirmationPrompt("Nice!", "Do you want to try this battle again?", ContinueCallback, true, "Yes", "No");
    }

    public void ContinueCallback(bool wantToContinue)
    {
        if (wantToContinue)
        {
            // This adds a fresh bot and shows the setup window again, and the lesson then starts
            // at once without waiting for its OK button.
            SetupLesson();
            StartLesson();
            RespawnPlayer();
        }
        else
        {
            HandlePassedTest();
        }
    }

    public override void HandlePassedTest()
    {
        base.HandlePassedTest();
        // Movement is locked here as well as in EndLesson, so the player stays still while the
        // setup window's hide leads into the end window.
        LockMovement();
        if (bot != null)
        {
            Destroy(bot.gameObject);
        }
        
    }
}
