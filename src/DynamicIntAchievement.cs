/*
 * Grants an achievement by comparing its int property against a target supplied at runtime through
 * SetComparisonValue instead of the inspector, checking each time the property updates.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "NewDynamicIntAchievement", menuName = "Achievements/DynamicIntAchievement")]
public class DynamicIntAchievement : Achievement
{
    public bool greaterThan;
    private int dynamicComparisonValue;
    private bool comparisonValueSet;
    public AchievementProperty<int> property;
    
    public void SetComparisonValue(int value)
    {
        dynamicComparisonValue = value;
        comparisonValueSet = true;
    }

    public void SetProperty(AchievementProperty<int> property)
    {
        this.property = property;
        this.property.PropertyUpdatedEvent += CheckForCondition;
    }

    public void CheckForCondition()
    {
        // Updates that arrive before SetComparisonValue are ignored, so a count of 0 cannot match
        // the default target of 0.
        if (comparisonValueSet)
        {
            // greaterThan means "at least": 5 against 5 passes and 4 fails; otherwise the test is
            // "at most."
            if (greaterThan ? property.value >= dynamicComparisonValue : property.value <= dynamicComparisonValue)
            {
                GrantAchievement();
            }
        }
    }

    public override void GrantAchievement()
    {
        base.GrantAchievement();
        property.PropertyUpdatedEvent -= CheckForCondition;
    }

    protected void OnDisable()
    {
        if (property != null)
        {
            property.PropertyUpdatedEvent -= CheckForCondition;
        }
    }
}
