/*
 * A lesson in which the player must knock a bot out. Setup adds a bot and subscribes to its death,
 * which passes the test and destroys the bot. Update locks the bot's movement on every frame, so
 * the bot stays a stationary target.
 */
using UnityEngine;

public class RamLesson : Lesson
{
    private PlayerManager bot;

    public override void SetupLesson()
    {
        base.SetupLesson();

        bot = GameplayController.Instance.AddBot(false, 1).GetComponent<PlayerManager>();
        bot.OnPlayerDied.AddListener(HandleBotKilling);
        bot.LockMovement();
    }

    private void Update()
    {
        if (bot != null)
        {
            bot.LockMovement();
        }
    }

    public override void RestartLesson()
    {
        // A restart request is acted on only while the bot is over terrain; otherwise nothing
        // happens.
        if (bot.IsOverTerrain)
        {
            base.RestartLesson();
        }
    }

    private void HandleBotKilling()
    {
        HandlePassedTest();
    }

    public override void HandlePassedTest()
    {
        base.HandlePassedTest();
        if (bot != null)
        {
            Destroy(bot.gameObject);
        }
        
    }
}
