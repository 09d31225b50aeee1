/*
 * Keeps a stacked kill feed. Each new entry is created under this panel at the prefab's position,
 * and every entry already queued slides down by one prefab height. Any entry that reports its time
 * ran out makes the queue drop its front entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class KillsPanelControler : MonoBehaviour
{
    [SerializeField] private GameObject KillLogEntryPrefab;
    private Queue<KillLogEntry> KillLogEntries = new Queue<KillLogEntry>();

    public void AddKill(KillLogEntry.KillType type, string killerName, string victimName = null)
    {
        GameObject killPanel = Instantiate(KillLogEntryPrefab, transform);
        KillLogEntry entry = killPanel.GetComponent<KillLogEntry>();
        entry.SetKillLog(type, killerName, victimName);
        // Expiry removes the queue's front entry, not necessarily the entry that raised the event.
        entry.OnKillLogExpired += RemoveEntry;

        if(KillLogEntries.Count > 0)
        {
            UpdateLogPositions();
        }

        KillLogEntries.Enqueue(entry);
    }

    private void UpdateLogPositions()
    {
        // With a prefab height of 40, every older row moves 40 units lower for each new kill.
        float movOffset = KillLogEntryPrefab.GetComponent<RectTransform>().rect.height;

        foreach(KillLogEntry e in KillLogEntries)
        {
            e.GetComponent<RectTransform>().anchoredPosition -= new Vector2(0, movOffset);
        }
    }

    private void RemoveEntry()
    {
        KillLogEntries.Dequeue();
    }
}
