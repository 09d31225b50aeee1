/*
 * Shows a scrolling window of leaderboard rows that is filled from PlayFab pages as the user
 * scrolls. The first Show subscribes the handlers, then asks for the top page and the user's
 * position; the reply around the user builds the first rows and centers on the user. After that,
 * Update raises ReachedScrollerEnd near either end, and its handler requests the adjoining page,
 * noting the direction in pageToBottom. sentRequest blocks new requests until a page is added and
 * one second has passed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PlayFab.ClientModels;
using UnityEngine.EventSystems;

public class LeaderboardPanelController : PopupWindow
{
    public GameObject leaderboardEntryPrefab;
    public Sprite[] leaderboardEntryImages;

    public GameObject leaderboardPanel;
    public ScrollRect scrollRect;
    public RectTransform contentsTransform;

    public TMP_Text ownRankText;

    /// <summary>
    /// Latest page around the user, stored by LoadAroundUser and read by ShowEntriesAroundUser.
    /// </summary>
    private List<PlayerLeaderboardEntry> entriesAroundUser = new List<PlayerLeaderboardEntry>();

    /// <summary>
    /// Rows in rank order with the top at First; Update reads both ends to decide whether to page
    /// up or down.
    /// </summary>
    private LinkedList<LeaderboardEntry> leaderboardEntryPanels = new LinkedList<LeaderboardEntry>();
    /// <summary>
    /// Set while a page request is pending or its one-second cool-down runs; Update sends nothing
    /// while it is true.
    /// </summary>
    private bool sentRequest = false;

    
    /// <summary>
    /// Used both as the page size asked of PlayFab and as the most rows kept in the list.
    /// </summary>
    public int recordsInLeaderboardLimit = 300;

    /// <summary>
    /// Starts at -1, which matches no rank, so downward paging stays allowed until it is set.
    /// </summary>
    private int lastPosition = -1;
    /// <summary>
    /// False until ShowMoreEntries first adds a page; that first page skips the synthetic drag
    /// events.
    /// </summary>
    private bool initialized = false;
    private bool awaitingEntriesAroundUser;
    /// <summary>
    /// Direction of the pending page: true for below, false for above, null for none. Null makes
    /// HandleLeaderboardData ignore leaderboard replies, including the top page asked for in Show.
    /// </summary>
    private bool? pageToBottom;

    private int currentLeaderboardEntryImageIndex = 0;

    /// <summary>
    /// The setter wraps to 0, so with two sprites and the post-increment in GenerateEntry the rows
    /// use images 0, 1, 0, 1.
    /// </summary>
    private int CurrentLeaderboardEntryImageIndex
    {
        get { return currentLeaderboardEntryImageIndex; }
        set
        {
            currentLeaderboardEntryImageIndex = value;
            if(currentLeaderboardEntryImageIndex >= leaderboardEntryImages.Length)
            {
                currentLeaderboardEntryImageIndex = 0;
            }
        }
    }

    public delegate void ReachedScrollerEndHandler(bool bottom, int startingPosition);
    public event ReachedScrollerEndHandler ReachedScrollerEnd;

    private void Update()
    {
        if (leaderboardEntryPanels.Count > 0)
        {
            if(!sentRequest)
            {
                // normalizedPosition.y is 1 at the top of the ScrollRect and 0 at the bottom, so
                // above 0.75 asks for ranks above the first row unless that row is rank 1.
                if (scrollRect.normalizedPosition.y > 0.75f)
                {
                    if(leaderboardEntryPanels.First.Value.position != 1)
                    {
                        OnScrollbarEndReached(false, leaderboardEntryPanels.First.Value.position);
                    }            
                }
                else if(scrollRect.normalizedPosition.y < 0.25f)
                {
                    // lastPosition holds the last rank once a request below it came back empty.
                    if (leaderboardEntryPanels.Last.Value.position != lastPosition)
                    {
                        OnScrollbarEndReached(true, leaderboardEntryPanels.Last.Value.position);
                    }
                }
            }                 
        }
    }

    /// <summary>
    /// The rank passed is the one on the row at the end that was reached.
    /// </summary>
    protected virtual void OnScrollbarEndReached(bool bottom, int startingPosition)
    {
        if (ReachedScrollerEnd != null)
        {
            ReachedScrollerEnd(bottom, startingPosition);
            // Set only when a listener exists.
            sentRequest = true;
        }
    }

    public override void Show()
    {
        base.Show();

        if(leaderboardEntryPanels.Count == 0)
        {
            // Both requests run only on the first show; later shows reuse the rows already built.
            // The rows around the user come first; scrolling to either end asks for more.
            PF_Bridge.OnPlayfabCallbackSuccess -= HandleLeaderboardData;
            PF_Bridge.OnPlayfabCallbackSuccess += HandleLeaderboardData;
            ReachedScrollerEnd -= RequestMoreEntries;
            ReachedScrollerEnd += RequestMoreEntries;
            awaitingEntriesAroundUser = true;
            PF_PlayerData.GetLeaderboard("RankPoints", recordsInLeaderboardLimit, 0);
            PF_PlayerData.GetUserLeaderboardPosition("RankPoints", recordsInLeaderboardLimit);
        }

        // Reset on every show so the sprite cycle restarts from the first image.
        CurrentLeaderboardEntryImageIndex = 0;
    }

    private void OnDestroy()
    {
        PF_Bridge.OnPlayfabCallbackSuccess -= HandleLeaderboardData;
    }

    private void HandleLeaderboardData(string details, PlayFabAPIMethods method, MessageDisplayStyle displayStyle)
    {
        if (method == PlayFabAPIMethods.GetLeaderboardAroundCharacter && awaitingEntriesAroundUser)
        {
            awaitingEntriesAroundUser = false;
            // With the user alone on the board only the position comes back; the top rows hold them.
            LoadAroundUser(PF_PlayerData.leaderBoardAroundPlayer.Count > 0 ? PF_PlayerData.leaderBoardAroundPlayer : PF_PlayerData.leaderBoard,
                PF_PlayerData.playerDisplayData.CurrentLeaderboardPosition);
            ShowEntriesAroundUser();
        }
        else if (method == PlayFabAPIMethods.GetPlayerLeaderboard && pageToBottom != null)
        {
            ShowMoreEntries(PF_PlayerData.leaderBoard, pageToBottom.Value);
            // Cleared so a later leaderboard reply with no pending page request is ignored.
            pageToBottom = null;
        }
    }

    private void RequestMoreEntries(bool bottom, int startingPosition)
    {
        // Positions on the rows are one-based, the request's start is zero-based.
        pageToBottom = bottom;
        // Downward, a last row of rank 350 gives start 350, which is zero-based rank 351, and asks
        // for 300 rows. Upward, a first row of rank 400 gives start 99 and count 300, covering
        // ranks 100 to 399; a first row of rank 50 gives start 0 and count 49.
        int start = bottom ? startingPosition : Mathf.Max(0, startingPosition - 1 - recordsInLeaderboardLimit);
        PF_PlayerData.GetLeaderboard("RankPoints", bottom ? recordsInLeaderboardLimit : startingPosition - 1 - start, start);
    }
 
    public void LoadAroundUser(List<PlayerLeaderboardEntry> newEntries, int userPosition)
    {
        entriesAroundUser = newEntries;
        // PlayFab positions are zero-based, so position 0 shows as rank 1; CenterOnCurrentUser
        // parses this text back to find the user's row.
        ownRankText.text = (userPosition + 1).ToString();
    }

    public void ShowEntriesAroundUser()
    {
        for (int i = 0; i < entriesAroundUser.Count; i++)
        {
            string name = GetName(entriesAroundUser[i].DisplayName);
            string trailer = GetTrailer(entriesAroundUser[i].DisplayName);
            LeaderboardEntry entry = GenerateEntry(entriesAroundUser[i].Position + 1, name, trailer, entriesAroundUser[i].StatValue);
            InsertNewEntry(entry, true);
        }

        CenterOnCurrentUser();
    }

    private void CenterOnCurrentUser()
    {
        float offsetFromCenteredRank = 0f;
        LinkedListNode<LeaderboardEntry> centerNode = leaderboardEntryPanels.First;
        // Adds 100 per row from the top until reaching the row whose rank equals the shown rank,
        // stopping at the last row if none matches. If the user is on the fourth row, the offset
        // is 300.
        while (centerNode.Next != null)
        {
            if (centerNode.Value.position == int.Parse( ownRankText.text))
            {
                break;
            }
            offsetFromCenteredRank += 100;
            centerNode = centerNode.Next;
        }

        // The value starts at minus half the content height and is clamped to plus or minus half;
        // with height 2000 and offset 300 it is -700.
        var centeredContentY = Mathf.Clamp(-contentsTransform.sizeDelta.y / 2 + offsetFromCenteredRank, -contentsTransform.sizeDelta.y / 2, contentsTransform.sizeDelta.y / 2);
        contentsTransform.anchoredPosition = new Vector2(0, centeredContentY);

        Canvas.ForceUpdateCanvases();

        // Holds off Update's end-of-scroll requests for one second so the jump itself does not
        // start a page request.
        sentRequest = true;
        StartCoroutine(DelayRequestAquisition());
    }

    #region leaderboard

    public void ShowMoreEntries(List<PlayerLeaderboardEntry> newEntries, bool toBottom)
    {
        if (newEntries.Count != 0)
        {
            // Upward pages are walked from last to first because each row goes to the front; for
            // ranks 100 to 399 the walk ends with 100 on top.
            for (int i = toBottom ? 0 : newEntries.Count - 1;
                 toBottom ? i < newEntries.Count : i >= 0;
                 i = toBottom ? i + 1 : i - 1)
            {
                string name = GetName(newEntries[i].DisplayName);
                string trailer = GetTrailer(newEntries[i].DisplayName);
                LeaderboardEntry entry = GenerateEntry(newEntries[i].Position + 1, name, trailer, newEntries[i].StatValue);

                if(!toBottom)
                {
                    // Making it the first sibling keeps the layout order matching the list when
                    // rows are added above.
                    entry.transform.SetAsFirstSibling();
                }

                InsertNewEntry(entry, toBottom);
            }

            // An end-drag then begin-drag event makes the ScrollRect take its drag start again
            // from the moved content.
            if(initialized)
            {
                PointerEventData pointerData = new PointerEventData(EventSystem.current);
                ExecuteEvents.Execute(scrollRect.gameObject, pointerData, ExecuteEvents.endDragHandler);
                ExecuteEvents.Execute(scrollRect.gameObject, pointerData, ExecuteEvents.beginDragHandler);
            }
            else
            {
                initialized = true;
            }

            Canvas.ForceUpdateCanvases();
        }
        else if (toBottom)
        {
            lastPosition = leaderboardEntryPanels.Last.Value.position;
        }
        
        // Coroutines cannot start on an inactive GameObject, so a hidden panel clears the lock at
        // once.
        if(this.gameObject.activeSelf)
        {
            StartCoroutine(DelayRequestAquisition());
        }
        else
        {
            sentRequest = false;
        }
    }

    private IEnumerator DelayRequestAquisition()
    {
        yield return new WaitForSeconds(1);
        sentRequest = false;
    }

    private void InsertNewEntry(LeaderboardEntry entry, bool toBottom)
    {
        float offsetSize;

        if (toBottom)
        {
            leaderboardEntryPanels.AddLast(entry);
            // Content moves by the row height less 10 toward the new row, so a 110-high row added
            // at the bottom changes y by -100.
            offsetSize = -entry.GetComponent<RectTransform>().rect.height + 10;
        }
        else
        {
            leaderboardEntryPanels.AddFirst(entry);
            offsetSize = entry.GetComponent<RectTransform>().rect.height - 10;
        }

        contentsTransform.anchoredPosition = new Vector2(
                contentsTransform.anchoredPosition.x,
                contentsTransform.anchoredPosition.y + offsetSize);

        // Reached max size for queue
        if (leaderboardEntryPanels.Count > recordsInLeaderboardLimit)
        {
            // Trimming removes the row at the far end from the insert, so a bottom insert making
            // 301 rows with a limit of 300 destroys the top row.
            if (toBottom)
            {
                Destroy(leaderboardEntryPanels.First.Value.gameObject);
                leaderboardEntryPanels.RemoveFirst();
            }
            else
            {
                Destroy(leaderboardEntryPanels.Last.Value.gameObject);
                leaderboardEntryPanels.RemoveLast();
            }
        }
    }

    private LeaderboardEntry GenerateEntry(int position, string name, string trailer, int statValue)
    {
        GameObject entry = Instantiate(leaderboardEntryPrefab, leaderboardPanel.transform);
        // The post-increment reads the current index, then advances it through the wrapping
        // setter.
        entry.GetComponent<Image>().sprite = leaderboardEntryImages[CurrentLeaderboardEntryImageIndex++];
        entry.GetComponent<LeaderboardEntry>().SetValues(position, name, trailer, statValue);

        return entry.GetComponent<LeaderboardEntry>();
    }

    private LeaderboardEntry GenerateEmptyEntry()
    {
        GameObject entry = Instantiate(leaderboardEntryPrefab, leaderboardPanel.transform);
        entry.GetComponent<Image>().sprite = leaderboardEntryImages[CurrentLeaderboardEntryImageIndex++];
        entry.GetComponent<LeaderboardEntry>().SetEmpty();

        return entry.GetComponent<LeaderboardEntry>();
    }

    /// <summary>
    /// The name is everything before the last playerNameTrailerSize characters; with a size of 4,
    /// "Foo1234" gives "Foo". A null name, or one not longer than the trailer, gives null.
    /// </summary>
    private string GetName(string displayName)
    {
        if (displayName != null && displayName.Length > PF_PlayerData.playerNameTrailerSize)
        {
            return displayName.Substring(0, displayName.Length - PF_PlayerData.playerNameTrailerSize);
        }

        return null;
    }

    /// <summary>
    /// The trailer is the last playerNameTrailerSize characters, "1234" in the same example, with
    /// the same null cases.
    /// </summary>
    private string GetTrailer(string displayName)
    {
        if (displayName != null && displayName.Length > PF_PlayerData.playerNameTrailerSize)
        {
            return displayName.Substring(displayName.Length - PF_PlayerData.playerNameTrailerSize, PF_PlayerData.playerNameTrailerSize);
        }

        return null;
    }

    #endregion
}
