using Photon.Pun;

/// <summary>
/// Signs the player in: the PlayFab login by device id first, then the Photon connection under
/// the player's PlayFab id, to the region picked in the dev panel if there is one. Photon's
/// OnConnectedToMaster then carries the start on (Launcher, MatchMaker).
/// </summary>
public class AuthControl : MonoBehaviourPunSingleton<AuthControl>
{
    public override void OnEnable()
    {
        base.OnEnable();
        PF_Authentication.OnLoginSuccess += HandleOnLoginSuccess;
    }

    public override void OnDisable()
    {
        base.OnDisable();
        PF_Authentication.OnLoginSuccess -= HandleOnLoginSuccess;
    }

    public void Login(bool createAccount)
    {
        PF_Authentication.LoginWithDeviceId(createAccount);
    }

    private void HandleOnLoginSuccess(string message, MessageDisplayStyle style)
    {
        PhotonNetwork.NickName = PF_PlayerData.playFabID;

        string region = GameController.Instance.RegionToConnect;
        if (string.IsNullOrEmpty(region))
        {
            PhotonNetwork.ConnectUsingSettings();
        }
        else
        {
            PhotonNetwork.ConnectToRegion(region);
        }
    }
}
