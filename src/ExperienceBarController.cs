/*
 * Animates an image fill as an experience bar. Activate seeds the fill from the player's current
 * level progress, stores the experience still to add and registers callbacks. Update then advances
 * the fill each frame, wraps it at full to signal a level-up and fires the final callback once the
 * stored experience is spent. The finalPosReached flag halts further filling until the next
 * Activate, and OnDisable clears both callback lists.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


public class ExperienceBarController : MonoBehaviour
{
    public float ratioFillPerSecond = 0.1f;
    public ParticleSystem levelUpParticleSystem;
    public Image displaySlider;

    private Text levelText;
    private UnityAction onSliderEndReachedCallback;
    private UnityAction onFinalDestinationReachedCallback;

    private float experienceToAdd; 
    private int addedLevels;

    private bool finalPosReached;

    void Start()
    {
        levelText = GetComponentInChildren<Text>();
    }

    /// <summary>
    /// levelText may still be null if Activate runs before Start, so it is looked up here too.
    /// </summary>
    public void Activate(int experienceToAdd, UnityAction onSliderEndReachedCallback, UnityAction onFinalDestinationReachedCallback)
    {
        if (levelText == null)
        {
            levelText = GetComponentInChildren<Text>();
        }

        // Fill is the level's progress ratio; for example, 150 of 500 experience gives 0.3.
        displaySlider.fillAmount = (float) PF_PlayerData.playerDisplayData.CurrentLevelExperience / (float) PF_PlayerData.playerDisplayData.ExperienceNeededToLevelUp;
        levelText.text = PF_PlayerData.playerDisplayData.PlayerLevel.ToString();

        this.experienceToAdd = experienceToAdd;

        // Handlers are added rather than replaced, so calling Activate twice without a disable in
        // between fires both sets.
        this.onSliderEndReachedCallback += onSliderEndReachedCallback + showLevelUpParticleSystem;
        this.onFinalDestinationReachedCallback += onFinalDestinationReachedCallback;
        finalPosReached = false;

        gameObject.SetActive(true);
    }

    void Update()
    {
        if(!finalPosReached) {
            if (experienceToAdd > 0)
            {
                float diffFillAmount = ratioFillPerSecond * Time.deltaTime;
                // Experience spent tracks the fill: at 0.1 per second, a 0.02 s frame and 500
                // needed per level, the fill rises 0.002 and experienceToAdd drops by 1.
                experienceToAdd -= diffFillAmount * PF_PlayerData.playerDisplayData.ExperienceNeededToLevelUp;

                //Check if the level has changed
                if (displaySlider.fillAmount + diffFillAmount < 1)
                {
                    displaySlider.fillAmount += diffFillAmount;
                }
                else
                {
                    // Overflow carries into the new level, so 0.99 plus 0.02 becomes 0.01.
                    displaySlider.fillAmount = displaySlider.fillAmount + diffFillAmount - 1;
                    OnSliderEndReached();
                }
            }
            else
            {
                OnFinalDestinationReached();
            }
        }

        if (Input.GetKeyDown(KeyCode.C))
        {
            showLevelUpParticleSystem();
        }
    }
    
    private void OnSliderEndReached()
    {
        onSliderEndReachedCallback?.Invoke();
        levelText.text = PF_PlayerData.playerDisplayData.PlayerLevel.ToString();
    }

    private void OnFinalDestinationReached()
    {
        onFinalDestinationReachedCallback?.Invoke();
        finalPosReached = true;
    }

    private void OnDisable()
    {
        // Subtracting a delegate from itself leaves the field null, removing every handler
        // Activate added.
        onSliderEndReachedCallback -= onSliderEndReachedCallback;
        onFinalDestinationReachedCallback -= onFinalDestinationReachedCallback;
    }


    private void showLevelUpParticleSystem() {
    }
}
