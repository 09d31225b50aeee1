/*
 * Fills one leaderboard row's two text fields, either with a rank line and points or with empty
 * strings. It keeps the rank in position so the panel can tell which ranks it holds.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class LeaderboardEntry : MonoBehaviour
{
    [SerializeField] private TMP_Text positionAndNameHolder;
    [SerializeField] private TMP_Text rankPointsHolder;


    public static uint numEntries = 0;
    public int position;

    private void SetPositionAndName(int pos, string name, string trailer)
    {
        position = pos;
        // For pos 3, name "Foo" and trailer "1234" the text is "3. Foo #1234".
        positionAndNameHolder.text = pos + ". " + name + " #" + trailer;
    }

    private void SetRankPoints(int points)
    {
        rankPointsHolder.text = points.ToString();
    }

    public void SetValues(int pos, string name, string trailer, int points)
    {
        SetPositionAndName(pos, name, trailer);
        SetRankPoints(points);
    }

    public void SetEmpty()
    {
        positionAndNameHolder.text = string.Empty;
        rankPointsHolder.text = string.Empty;
    }

    private void OnDestroy()
    {
        
    }

}
