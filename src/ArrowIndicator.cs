/*
 * Drives a stamina ring shown near a player and points the object along that player's movement
 * direction. Start grows the object to full scale over one second and hands the parent's transform
 * to the blob shadow. InitializeIndicator must run before the other methods do anything, because
 * it creates the ring from the prefab. Until it runs, ShowIndicator, HideIndicator, Fill and
 * Update all do nothing. Update only steers while the ring is visible.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ArrowIndicator : MonoBehaviour
{
    public Vector3 parentOffset;
    public GameObject parent;
    public LayerMask layerMask;
    public GameObject playerUIObjectPrefab;

    public float MoveSpeed = 1.5f;
    public float CurrentDistanceRatio = 1;
    public float maxDistance = 5;
    public float lerpSpeed = 5;
    public float visibilityLerpSpeed = 3;

    private GameObject playerUIObject;
    private Image sliderImage;
    public BlobShadow blobShadow;
    // Start is called before the first frame update
    void Start()
    {
        parent = transform.parent.gameObject;
        transform.DOScale(1f, 1f);
        blobShadow._parent = parent.transform;
    }

    public void InitializeIndicator()
    {
        playerUIObject = Instantiate(playerUIObjectPrefab, transform);
        playerUIObject.transform.localPosition = new Vector3(0, .185f, .75f);

        // Game start and end events show or hide the ring without any further calls.
        GameplayController.Instance.gameStartEvent.AddListener(() => { playerUIObject.SetActive(true); });
        GameplayController.Instance.gameEndedEvent.AddListener(() => { playerUIObject.SetActive(false);});
        // The ring is shown first so GetComponentInChildren can find the radial indicator, since
        // by default that lookup skips inactive objects.
        ShowIndicator();
        sliderImage = playerUIObject.GetComponentInChildren<RadialStaminaIndicator>().GetComponent<Image>();
        HideIndicator();
    }
    public void ShowIndicator()
    {
        if (playerUIObject != null)
        {
            playerUIObject.SetActive(true);
        }
    }
    
    public void Fill(float ratio)
    {
        if (playerUIObject != null)
        {
            sliderImage.fillAmount = ratio;
        }
    }

    public void HideIndicator()
    {
        if (playerUIObject != null)
        {
            playerUIObject.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (playerUIObject != null)
        {
            if (playerUIObject.activeSelf)
            {
                // The ratio climbs while below 0.75 and falls by 0.015 otherwise. From its start
                // of 1 it drops to just under 0.75, then hovers there.
                if (CurrentDistanceRatio < .75)
                {
                    CurrentDistanceRatio += .02f;
                }
                else if (CurrentDistanceRatio > .35)
                {
                    CurrentDistanceRatio -= .015f;
                }

                // The player's yaw plus the signed angle from their forward to their movement
                // vector gives the world yaw of the movement direction.
                transform.eulerAngles = new Vector3(0, PlayerManager.LocalPlayerInstance.transform.eulerAngles.y + Vector3.SignedAngle(PlayerManager.LocalPlayerInstance.transform.forward, PlayerManager.LocalPlayerManagerInstance.movementVector, Vector3.up), 0);
            }
        }

    }

}
