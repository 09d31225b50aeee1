/*
 * Shows a developer overlay with Photon connection figures refreshed every second, plus a region
 * picker driven by keys. Awake deactivates the object unless dev mode is on. Pressing 0 toggles
 * the picker; while it is open, the client disconnects whenever it finds itself connected. A
 * number key stores the matching region in GameController.RegionToConnect and closes the picker.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using UnityEngine.UI;

public class MainMenuDevInfoPanel : MonoBehaviourPunCallbacks
{
    public string[] availableRegions = { "eu", "us", "asia", "au", "ru", "sa", "cn" };
    private bool reconnectingEnabled;
    public Text info;
    private float refreshTime = 1.0f;

    private void Awake()
    {
        if(!GameController.Instance.devModeEnabled)
        {
            this.gameObject.SetActive(false);
        }
        else
        {
            StartCoroutine(ShowInfo());
        }
    }

    private IEnumerator ShowInfo()
    {
        while(true)
        {
            //players
            //ping
            //server region
            info.text = "Online: " + PhotonNetwork.CountOfPlayers + 
                "\nRegion: " + PhotonNetwork.CloudRegion +
                "\nPing: " + PhotonNetwork.GetPing() +
                "\nRooms: " + PhotonNetwork.CountOfRooms +
                "\nPlayers in rooms: " + PhotonNetwork.CountOfPlayersInRooms;

            if (reconnectingEnabled)
            {
                info.text += "\n\nReconnecting menu enabled: \n";
                for (int i = 0; i < availableRegions.Length; i++)
                {
                    // Numbers shown start at 1 to match the keys read in HandleInput.
                    info.text += "#" + (i + 1) + " " + availableRegions[i] + "  ";
                }
            }

            // Text is rebuilt only at each refresh, so opening or closing the picker shows up to a
            // second late.
            yield return new WaitForSeconds(refreshTime);
        }
    }

    public void Update()
    {
        HandleInput();
    }

    private void HandleInput()
    {
        if(Input.GetKeyDown("0"))
        {
            reconnectingEnabled = !reconnectingEnabled;
        }

        if(reconnectingEnabled)
        {
            if(PhotonNetwork.IsConnected)
            {
                PhotonNetwork.Disconnect();
            }

            for (int i = 0; i < availableRegions.Length; i++)
            {
                // Alpha1 to Alpha7 are consecutive key codes, so key 3 gives index 2, "asia".
                if (Input.GetKeyDown(KeyCode.Alpha1 + i))
                {
                    GameController.Instance.RegionToConnect = availableRegions[i];
                    reconnectingEnabled = !reconnectingEnabled;
                }
            }
        }
    }
}
