/*
 * Shows owned chests as filled slot images and lets the player open them one at a time. Initialize
 * stores the count, enables the open button if any chests are owned, adds the caller's callback
 * and fills the first slots. Each opening notifies listeners, lowers the count and empties the
 * last filled slot.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class RewardsPanelController : MonoBehaviour
{
    public Sprite filledChestSlot;
    public Sprite emptyChestSlot;
    public List<Image> chestSlots;

    public Button openChestButton;

    public UnityAction chestOpeningInitiated;

    int ownedChestCount;

    private void Start()
    {
        if(chestSlots.Count == 0)
        {
            Debug.LogWarning("No chest slots displays set");
        }
    }

    public void Initialize(int ownedChestCount, UnityAction chestOpeningCallback)
    {
        this.ownedChestCount = ownedChestCount;

        if(ownedChestCount > 0)
        {
            openChestButton.interactable = true;
        }

        // Callbacks accumulate, so calling Initialize again adds another listener rather than
        // replacing the first.
        chestOpeningInitiated += chestOpeningCallback;

        SetChestSlots();
    }

    void SetChestSlots()
    {
        for (int i = 0; i < chestSlots.Count; i++)
        {
            if (ownedChestCount <= i)
            {
                return;
            }
            chestSlots[i].sprite = filledChestSlot;
        }
    }

    public void InitiateChestOpening()
    {
        if(chestOpeningInitiated != null)
        {
            chestOpeningInitiated();
        }
        ownedChestCount--;
        if(ownedChestCount == 0)
        {
            openChestButton.interactable = false;
        }
        // Searching from the end empties slots right to left, the reverse of the order in which
        // SetChestSlots fills them.
        for(int i = chestSlots.Count - 1; i >= 0; i--)
        {
            if(chestSlots[i].sprite == filledChestSlot)
            {
                chestSlots[i].sprite = emptyChestSlot;
                break;
            }
        }
    }
}
