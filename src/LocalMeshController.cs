/*
 * Shows one model from ramObjects at a time and cycles through them with wrap-around. Awake takes
 * the starting index from GameController, and every change writes the new index back there, so the
 * next instance starts on the same model.
 */
using System.Collections.Generic;
using UnityEngine;

public class LocalMeshController : MonoBehaviour
{
    public List<GameObject> ramObjects;
    bool gotResponseFromMaster;
    public int currentMeshIndex { get; private set; }

    void Awake()
    {
        currentMeshIndex = GameController.Instance.currentRamIndex;
        ChangeModel(true);
    }

    int GetNextModelIndex(int currentIndex)
    {
        // The index wraps around: with three models, index 2 goes to 0, and GetPreviousModelIndex
        // takes 0 to 2.
        return currentIndex == ramObjects.Count - 1
            ? 0
            : currentIndex + 1;
    }

    int GetPreviousModelIndex(int currentIndex)
    {
        return currentIndex == 0
            ? ramObjects.Count - 1
            : currentIndex - 1;
    }

    public void ChangeModelToNext()
    {
        ChangeModelToIndex(GetNextModelIndex(currentMeshIndex));
    }

    public void ChangeModelToPrevious()
    {
        ChangeModelToIndex(GetPreviousModelIndex(currentMeshIndex));
    }

    public void ChangeModelToIndex(int index)
    {
        // Only the old model is hidden here. ChangeModel(false) then shows the new one without
        // touching the others.
        ramObjects[currentMeshIndex].SetActive(false);
        currentMeshIndex = index;
        GameController.Instance.currentRamIndex = index;
        ChangeModel(false);
    }    

    void ChangeModel(bool disableAll)
    {
        if (disableAll)
        {
            for (int i = 0; i < ramObjects.Count; i++)
            {
                ramObjects[i].SetActive(false);
            }
        }

        SetVisibility(true);
    }

    public void SetVisibility(bool isVisible)
    {
        ramObjects[currentMeshIndex].SetActive(isVisible);
        ramObjects[currentMeshIndex].GetComponent<Animator>().ResetTrigger("running");
    }
}
