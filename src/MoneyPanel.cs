using DG.Tweening;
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
    /// Counts the shown value up by the given amount, one coin every 0.05 s. A tween, not a coroutine: the end screen
    /// counts while its window is still inactive.
    /// </summary>
    public void ChangeMoneyAmount(int amount)
    {
        DOTween.To(() => moneyValue, value => SetValue((int)value), moneyValue + amount, amount * 0.05f).SetEase(Ease.Linear);
    }

    private void SetValue(int value)
    {
        moneyValue = value;
        moneyText.text = value.ToString();
    }
}
