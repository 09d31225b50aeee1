/*
 * Grants an achievement by comparing a shared int property against a fixed inspector threshold
 * each time the property updates, and unsubscribes once granted.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewIntAchievement", menuName = "Achievements/IntAchievement")]
public class IntAchievement : Achievement
{
    public bool greaterThan;
    public int comparisonValue;
    public AchievementProperty<int> property;

    public void SetProperty(AchievementProperty<int> property)
    {
        this.property = property;
        this.property.PropertyUpdatedEvent += CheckForCondition;
    }

    public void CheckForCondition()
    {
        // The test is inclusive: with comparisonValue 10 and greaterThan set, 10 passes and 9
        // fails; without greaterThan, 10 passes and 11 fails.
        if (greaterThan ? property.value >= comparisonValue : property.value <= comparisonValue)
        {
            GrantAchievement();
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
