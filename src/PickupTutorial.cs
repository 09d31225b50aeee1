/*
 * A pickup lesson that spawns coins one at a time across a list of spawn points. Setup spawns the
 * first coin and subscribes to coin collection, and each collected coin spawns a coin at the next
 * point. Once every point has been used, the next collection unsubscribes and passes the test. For
 * example, with three points, the call made after the third coin is picked up passes.
 */
using System.Collections.Generic;
using UnityEngine;

public class PickupTutorial : Lesson
{
    public List<CollectibleSpawnPoint> collectibleSpawnPoints;

    private PlayerManager bot;
    private int spawnedCoinsCount = 0;

    public override void SetupLesson()
    {
        base.SetupLesson();

        HandleCoinCollection();
        Coin.onCoinCollected.AddListener(HandleCoinCollection);
    }

    private void HandleCoinCollection()
    {
        if (spawnedCoinsCount < collectibleSpawnPoints.Count)
        {
            collectibleSpawnPoints[spawnedCoinsCount].SpawnCollectible("Coin");
            spawnedCoinsCount++;
        }
        else
        {
            Coin.onCoinCollected.RemoveListener(HandleCoinCollection);
            HandlePassedTest();
        }
    }
}
