/*
 * Shows one kill-feed row that pops in, stays for a set time and then removes itself. Awake starts
 * the LifeCycle coroutine during instantiation, and SetKillLog then fills in the names and icon,
 * as the kills panel does right after Instantiate. Either name that matches the local player's
 * name is highlighted. When the display time ends, OnKillLogExpired fires before the shrink tween,
 * so listeners hear of it about one second before the object is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Photon.Pun;
using TMPro;
using DG.Tweening;

public class KillLogEntry : MonoBehaviour

{
    /// <summary>
    /// Raised once, when the display time ends and before the shrink tween; the kills panel uses it
    /// to drop this row from its queue.
    /// </summary>
    public UnityAction OnKillLogExpired;
    [SerializeField] private TMP_Text KillerName;
    [SerializeField] private TMP_Text VictimName;
    [SerializeField] private Image KillImage;
    
    private KillType killType;

    public enum KillType
    {
        NORMAL,
        SELF,
        SHIT,
        BUSH
    }

    /// <summary>
    /// Seconds at full size, counted after the one-second pop-in, so a value of 5 gives a life of
    /// about 7 seconds. It is read in Awake, so changing it after instantiation does not affect the
    /// current row.
    /// </summary>
    public float LifeTime = 5f;

    [System.Serializable]
    public class StringImageDictionary : RotaryHeart.Lib.SerializableDictionary.SerializableDictionaryBase<string, Sprite> { }

    /// <summary>
    /// Sprites keyed by string in the inspector; SetKillImage looks up the keys "normal" and
    /// "self".
    /// </summary>
    [SerializeField]
    private StringImageDictionary KillImages = new StringImageDictionary();
   

    private void Awake()
    {
        StartCoroutine(LifeCycle(LifeTime));
    }

    #region public_methods
    /// <summary>
    /// A null victim name clears the victim text instead of setting it.
    /// </summary>
    public void SetKillLog(KillType type, string killerName, string victimName = null)
    {
        killType = type;
        KillerName.text = killerName;

        if(killerName == PlayerManager.LocalPlayerManagerInstance.name)
        {
            SetLocalPlayerTextProperties(ref KillerName);
        }

        if(victimName != null)
        {
            if(victimName == PlayerManager.LocalPlayerManagerInstance.name)
            {
                SetLocalPlayerTextProperties(ref VictimName);
            }
           
            VictimName.text = victimName;
        }
        else
        {
            VictimName.text = string.Empty;
        }

        SetKillImage(killType);
    }
    #endregion

    #region private_methods

    /// <summary>
    /// Font size grows by 2 on each call, so styling the same text twice adds 4.
    /// </summary>
    private void SetLocalPlayerTextProperties(ref TMP_Text txt)
    {
        txt.color = Color.white;
        txt.fontStyle = TMPro.FontStyles.Bold;
        txt.fontSize += 2;
    }

    private void SetKillImage(KillType killType)
    {
        switch(killType)
        {
            case KillType.NORMAL:
                KillImage.sprite = KillImages["normal"];
                break;
            case KillType.SELF:
                KillImage.sprite = KillImages["self"];
                break;
            case KillType.SHIT:
                break;
            case KillType.BUSH:
                break;
        }
    }

    #endregion

    #region coroutines

    private IEnumerator LifeCycle(float duration)
    {
        RectTransform entryRT = transform.GetComponent<RectTransform>();
        // Starting at zero scale hides the row until the bounce tween grows it to full size over
        // one second.
        entryRT.localScale = new Vector3(0, 0, 0);
        Tween SpawnTween = entryRT.DOScale(1f, 1f).SetEase(Ease.OutBounce);
        yield return SpawnTween.WaitForCompletion();

        yield return new WaitForSeconds(duration);
        if(OnKillLogExpired != null)
        {
            OnKillLogExpired.Invoke();
        }
        Tween KillTween = entryRT.DOScale(0f, 1f).SetEase(Ease.InOutCirc);
        yield return KillTween.WaitForCompletion();
        Destroy(gameObject);
    }

    #endregion
}
