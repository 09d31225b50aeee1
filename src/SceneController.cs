using Photon.Pun;
using UnityEngine.SceneManagement;

/// <summary>
/// The game's scenes and their loading: the main menu and the lobby (the gameplay root) load
/// locally; the tutorial map and the match maps load through Photon, so that the room follows
/// the master client.
/// </summary>
public class SceneController : MonoBehaviourPunSingleton<SceneController>
{
    public enum GameScenes
    {
        Launcher,
        SmallMainMenu_quavitia,
        Lobby,
        Transition,
        TutorialMap,
        DesertMap,
        WinterMap,
        BlockMap1
    }

    // The maps a match is played on.
    public GameScenes[] maps = { GameScenes.DesertMap, GameScenes.WinterMap, GameScenes.BlockMap1 };

    /// <summary>
    /// The loaded scene.
    /// </summary>
    public GameScenes activeScene
    {
        get { return System.Enum.Parse<GameScenes>(SceneManager.GetActiveScene().name); }
    }

    public void LoadMainMenu()
    {
        SceneManager.LoadScene(GameScenes.SmallMainMenu_quavitia.ToString());
    }

    public void LoadLobby()
    {
        SceneManager.LoadScene(GameScenes.Lobby.ToString());
    }

    public void LoadTutorial()
    {
        PhotonNetwork.LoadLevel(GameScenes.TutorialMap.ToString());
    }

    /// <summary>
    /// The master client loads a map picked at random for everyone in the room.
    /// </summary>
    public void RequestPhotonRandomMap()
    {
        if (!PhotonNetwork.IsMasterClient) return;

        PhotonNetwork.LoadLevel(maps[UnityEngine.Random.Range(0, maps.Length)].ToString());
    }
}
