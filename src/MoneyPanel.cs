using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows an amount of gold: the coins of the running round on the HUD, the round's total on the
/// end screen.
/// </summary>
public class MoneyPanel : MonoBehaviour
{
    public TMP_Text moneyText;

    public int moneyValue { get; private set; }

    public void Show(int value)
    {
        gameObject.SetActive(true);
        SetValue(value);
    }

    public void IncrementByOne()
    {
        SetValue(moneyValue + 1);
    }

    /// <summary>
    /// Counts the shown value up by the given amount, one coin every 0.05 s.
    /// </summary>
    public void ChangeMoneyAmount(int amount)
    {
        StartCoroutine(CountUp(moneyValue + amount));
    }

    private IEnumerator CountUp(int target)
    {
        while (moneyValue < target)
        {
            SetValue(moneyValue + 1);
            yield return new WaitForSeconds(0.05f);
        }
    }

    private void SetValue(int value)
    {
        moneyValue = value;
        moneyText.text = value.ToString();
    }
}
