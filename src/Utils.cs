/*
 * Static helpers for random vectors, screen raycasts, debug lines, binary object serialization,
 * string padding and parsing, player-name splitting, signed colored numbers, button state, Photon
 * cleanup, and ground-tag checks.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using TMPro;

public static partial class Utils
{
    /// <summary>
    /// Each axis is drawn independently from [offset, range + offset]. Range 2 with offset -1 gives
    /// a cube spanning -1 to 1.
    /// </summary>
    public static Vector3 RandomVectorInBox(float range, float offset = 0)
    {
        return new Vector3(
            UnityEngine.Random.Range(offset, range + offset),
            UnityEngine.Random.Range(offset, range + offset),
            UnityEngine.Random.Range(offset, range + offset));
    }

    public static RaycastHit CurrentScreenHit(Vector3 position)
    {
        RaycastHit hit;
        Ray ray = Camera.main.ScreenPointToRay (position);
        // The hit flag is ignored, so a miss returns a default RaycastHit with a null collider.
        Physics.Raycast(ray, out hit);
        return hit;
    }

    /// <summary>
    /// Builds a temporary two-point LineRenderer. Both the object and its new material are
    /// destroyed after duration seconds.
    /// </summary>
    public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0.1f)
    {
        GameObject myLine = new GameObject();
        myLine.transform.position = start;
        myLine.AddComponent<LineRenderer>();
        LineRenderer lr = myLine.GetComponent<LineRenderer>();
        lr.material = new Material(Shader.Find("Particles/Alpha Blended Premultiply"));
        lr.SetColors(color, color);
        lr.SetWidth(0.1f, 0.1f);
        lr.SetPosition(0, start);
        lr.SetPosition(1, end);
        GameObject.Destroy(myLine, duration);
        GameObject.Destroy(lr.material, duration);
    }
    public static byte[] ObjectToByteArray(UnityEngine.Object obj) {
        // A null object yields null instead of bytes.
        if (obj == null) {
            return null;
        }
        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
        System.IO.MemoryStream ms = new System.IO.MemoryStream();
        bf.Serialize(ms, obj);
        
        return ms.ToArray();
    }
    
    public static UnityEngine.Object ByteArrayToObject(byte[] arrBytes) {
        System.IO.MemoryStream memStream = new System.IO.MemoryStream();
        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binForm = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
        // A null array throws on Length. The Seek is required so Deserialize reads from the start.
        memStream.Write(arrBytes, 0, arrBytes.Length);
        memStream.Seek(0, System.IO.SeekOrigin.Begin);
        // Throws InvalidCastException if the payload isn't a UnityEngine.Object.
        return (UnityEngine.Object) binForm.Deserialize(memStream);
    }
    /// <summary>
    /// Truncates or right-pads with spaces to exactly length. ("abcdef", 3) gives "abc", and ("ab",
    /// 4) gives "ab  ". Null input throws.
    /// </summary>
    public static string fixedLength(string input, int length) {
        if (input.Length > length) {
            return input.Substring(0, length);
        } else {
            return input.PadRight(length, ' ');
        }
    } 
    
    public static void UnpackStringToIntArray(string stringToUnpack, ref int[] array, char splitCharacter = ',') {
        // "1,2,3" gives [1,2,3]. An empty or non-numeric segment makes int.Parse throw. The
        // caller's array is replaced, not filled.
        array = stringToUnpack.Split(splitCharacter).Select(int.Parse).ToArray();
    }

    public static Vector3 GetTarget(List<GameObject> targetList, bool isTargetPositionRandomized = false, float randomizedPositionRadius = 2)
    {
        // An empty list makes Range(0, 0) return 0, and indexing then throws. The chosen object
        // needs a Renderer.
        int _index = UnityEngine.Random.Range(0, targetList.Count);
        
        Vector3 target = targetList[_index].GetComponent<Renderer>().bounds.center;
        
        if(isTargetPositionRandomized) RandomizeTargetPosition (ref target, randomizedPositionRadius);
        
        return target;
    }

    public static string GetPlayerName(string fullName) {
        // The name is everything before the last playerNameTrailerSize characters. With a size of
        // 4, "Alex1234" gives "Alex". Null, or a length not greater than the size, gives null.
        if(fullName != null && fullName.Length > PF_PlayerData.playerNameTrailerSize) {
            return fullName.Substring(0, fullName.Length - PF_PlayerData.playerNameTrailerSize);
        } else return null;
    }
    
    public static string GetPlayerNameTrailer(string fullName) { 
        if(fullName != null && fullName.Length > PF_PlayerData.playerNameTrailerSize) {
            // Returns the trailing playerNameTrailerSize characters, so "Alex1234" gives "1234"
            // under the same rules.
            return fullName.Substring(fullName.Length - PF_PlayerData.playerNameTrailerSize, PF_PlayerData.playerNameTrailerSize);
        } else return null;
    }
    /// <summary>
    /// 5 shows "+5" in green, -3 shows "-3" in red (the minus comes from the int itself), and 0
    /// shows "0" in grey.
    /// </summary>
    public static void IntToTMPTextStaged(int number, ref TMP_Text TMPtext) {
        TMPtext.text = string.Empty;
        if(number > 0) {
            TMPtext.text += '+';
            TMPtext.color = Color.green;
        }
        else if(number < 0) TMPtext.color = Color.red;
        else TMPtext.color = Color.grey;
        TMPtext.text += number;
    }
    public static void SetButtonState(ref UnityEngine.UI.Button button, bool interactable) {
        button.interactable = interactable;
        if(interactable) {
            // Sets the image color explicitly to the normal or disabled tint.
            button.image.color = button.colors.normalColor;
        } else {
            button.image.color = button.colors.disabledColor;
        }
    }

    public static void PhotonNetworkClean(Component[] container) {
        // Walks backwards, clearing each object's buffered RPCs before network-destroying it. Each
        // element needs a PhotonView.
        for(int i = container.Length - 1; i >= 0; --i) {
            Photon.Pun.PhotonNetwork.OpCleanRpcBuffer(container[i].transform.GetComponent<Photon.Pun.PhotonView>());
            Photon.Pun.PhotonNetwork.Destroy(container[i].gameObject);
        }
    }

    public static bool isObjectOverObjectOfTag(ref GameObject obj, string tag)
    {
        // Casts 5 units straight down from the object's position and compares the tag of the hit's
        // root object. A miss returns false.
        if (Physics.Raycast(obj.transform.position, Vector3.down, out var hit, 5f))
        {
            if (hit.transform.root.gameObject.tag == tag) return true;
        }
        return false;
    }
}
