/*
 * Turns a reward id into a new scene object. Start builds a lookup from the inspector's
 * chestContents list. GetChestContent checks that lookup first and then falls back to
 * ColorManager's colour ids, where one shared colour prefab is tinted through ColorItemController.
 * Any other id returns null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayfabItemMapper : Singleton<PlayfabItemMapper>
{
    public GameObject colorObject;
    public List<ChestContent> chestContents = new List<ChestContent>();
    Dictionary<string, GameObject> chestContentsDictionary = new Dictionary<string, GameObject>();

    private void Start()
    {
        foreach (var chestContent in chestContents)
        {
            // Dictionary.Add throws on a repeated id, so each entry in chestContents needs a
            // distinct id.
            chestContentsDictionary.Add(chestContent.id, chestContent.prefab);
        }
    }

    public GameObject GetChestContent(string id)
    {
        if (chestContentsDictionary.ContainsKey(id))
        {
            return Instantiate(chestContentsDictionary[id]);
        }

        if (ColorManager.indexedColors.ContainsKey(id))
        {
            var colorObjectInstance = Instantiate(colorObject);
            colorObjectInstance.GetComponent<ColorItemController>().SetColor(id);
            return colorObjectInstance;
        }

        return null;
    }
}


[Serializable]
public class ChestContent
{
    public string id;
    public GameObject prefab;
}
