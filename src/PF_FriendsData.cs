using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Friend state held in static fields, shared across scenes; FriendList lasts for the whole session
/// and is only ever added to by GetFriends.
/// </summary>
public static class PF_FriendsData
{
    public static List<FriendInfo> FriendList = new List<FriendInfo>();

    //Player's current status
    public static FriendEntry.UserStatus currentStatus = FriendEntry.UserStatus.Offline;
    public static FriendEntry.UserStatus CurrentStatus
    {
        get
        {
            return currentStatus;
        }
        set
        {
            currentStatus = value;
            // Listeners are told after the field is written, so they read the new status.
            if (onCurrentStatusChange != null)
            {
                onCurrentStatusChange.Invoke();
            }
        }
    }
    

    //Allows other scripts to generate a list of friend objects and subscribe to their status updates
    public static event FriendStatusChanged onFriendStatusChanged;

    public delegate void FriendStatusChanged();

    //Event for any listening classes when the status of the player changes, so they can update their visuals to likewise
    public static UnityEvent onCurrentStatusChange = new UnityEvent();



    //Friend methods

    //The friend id types, for use in CreateFriendRequest and in AddFriend
    public enum FriendIdType
    { PlayFabId, Username, DisplayName };

    //Accepts a Friend Id Type and a string for the id, and sends a request to add a friend
    public static void AddFriend(FriendIdType idType, string friendId)
    {
        var request = new AddFriendRequest();
        switch (idType)
        {
            case FriendIdType.PlayFabId:
                request.FriendPlayFabId = friendId;
                break;
            case FriendIdType.Username:
                request.FriendUsername = friendId;
                break;
            case FriendIdType.DisplayName:
                request.FriendTitleDisplayName = friendId;
                break;
            default:
                Debug.LogError("Wrong FriendIdType in AddFriend function call");
                break;
        }
        // The request is sent even when idType matched no case, so in that case it carries no
        // friend id.
        PlayFabClientAPI.AddFriend(request, result => {
            Debug.Log("Friend added successfully!");
            //reload friends from PlayFab
            GetFriends();

            // Only adds by PlayFab id raise a success message; adds by username or display name
            // just reload the list.
            if (idType == FriendIdType.PlayFabId)
                PF_Bridge.RaiseCallbackSuccess(friendId, PlayFabAPIMethods.AddFriend, MessageDisplayStyle.success);
        }, DisplayPlayFabError);
    }

    //Request the current players friend list from PlayFab
    public static void GetFriends()
    {
        var request = new GetFriendsListRequest
        {
            IncludeSteamFriends = false,
            IncludeFacebookFriends = false,
        };

        PlayFabClientAPI.GetFriendsList(request, result => {

            // Friends already held are matched on PlayFab id; an entry already held keeps its
            // status and is not refreshed.
            IEnumerable<FriendInfo> newFriends = from x in result.Friends where !FriendList.Any(y => y.FriendPlayFabId == x.FriendPlayFabId) select x;

            foreach(FriendInfo info in newFriends)
            {
                // Every new entry starts as "Offline" so that Tags[0] always exists for the status
                // sort.
                info.Tags = new List<string>() { "Offline" };
                FriendList.Add(info);
            }

            PF_Bridge.RaiseCallbackSuccess(string.Empty, PlayFabAPIMethods.GetFriendList, MessageDisplayStyle.success);
        }, DisplayPlayFabError);
    }

    //Accepts a PlayFab FriendInfo object and removes that friend from the lists
    public static void RemoveFriend(FriendInfo friendInfo)
    {
        var request = new RemoveFriendRequest
        {
            FriendPlayFabId = friendInfo.FriendPlayFabId
        };

        PlayFabClientAPI.RemoveFriend(request, result => {
            // The local entry is removed only after the server confirms it; on error the list
            // stays unchanged.
            FriendList.Remove(friendInfo);
            PF_Bridge.RaiseCallbackSuccess(string.Empty, PlayFabAPIMethods.RemoveFriend, MessageDisplayStyle.success);
        }, DisplayPlayFabError);
    }

    private static void DisplayPlayFabError(PlayFabError error)
    {
        Debug.LogError(error.ErrorMessage);
    }

    private static void DisplayFriends()
    {
        foreach(FriendInfo fi in FriendList)
        {
            Debug.LogError("Name: " + fi.TitleDisplayName + ", PlayFabID: " + fi.FriendPlayFabId);
        }
    }

    public static bool IsFriended(string PlayFabId)
    {
        foreach(FriendInfo friend in FriendList)
        {
            if(friend.FriendPlayFabId == PlayFabId)
                return true;
        }

        return false;
    }

    //Changes a friends status and then raises the event to update all lists so they can all reorder themselves
    public static void SetFriendTagStatus(ref FriendInfo friend, string status)
    {
        // Tags[0] holds the status; other tags after it are kept.
        if (friend.Tags.Count > 0)
        {
            friend.Tags[0] = status;
        }
        else
            friend.Tags.Add(status);

        if (onFriendStatusChanged != null)
            onFriendStatusChanged();
    }

    //Returns all of the players friends ordered by Online, Idle, Offline
    public static IEnumerable<FriendInfo> GetFriendListOrderedByStatus()
    {
        // Each Tags[0] must parse as a UserStatus name, or Enum.Parse throws during enumeration.
        // The order comes from the enum's integer values, highest first.
        return FriendList.OrderByDescending(x => (int)(FriendEntry.UserStatus)Enum.Parse(typeof(FriendEntry.UserStatus), x.Tags[0]));
    }
}
