using TMPro;
using UnityEngine;

/// <summary>
/// The rank points on the end screen, and their change once the server has counted the match.
/// </summary>
public class EndroundScorePanel : MonoBehaviour
{
    public TMP_Text scoreText;
    public TMP_Text changeText;

    private int shownValue;

    public void Show(int rankPoints)
    {
        gameObject.SetActive(true);
        changeText.text = string.Empty;
        shownValue = rankPoints;
        scoreText.text = rankPoints.ToString();
    }

    public void UpdateScoreValue(int rankPoints)
    {
        Utils.IntToTMPTextStaged(rankPoints - shownValue, ref changeText);
        shownValue = rankPoints;
        scoreText.text = rankPoints.ToString();
    }
}
