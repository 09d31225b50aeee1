/// <summary>
/// A friend in the friend list. PF_FriendsData keeps each friend's status by name in the
/// friend's first tag.
/// </summary>
public class FriendEntry
{
    // Sorting by descending value lists playing friends first and offline ones last.
    public enum UserStatus
    {
        Offline,
        InLobby,
        Playing
    }
}
