/*
 * Grants an achievement when its shared bool property updates to conditionValue, then stops
 * listening, so it fires at most once per wiring.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewBoolAchievement", menuName = "Achievements/BoolAchievement")]
public class BoolAchievement : Achievement
{
    [Tooltip("Should achievement activate on true or false value?")]
    public bool conditionValue;
    public AchievementProperty<bool> property;

    public void SetProperty(AchievementProperty<bool> property)
    {
        this.property = property;
        this.property.PropertyUpdatedEvent += CheckForCondition;
    }

    public void CheckForCondition()
    {
        if (property.value == conditionValue)
        {
            GrantAchievement();
        }
    }

    /// <summary>
    /// Unsubscribes after the base grant, so later updates no longer re-check the condition.
    /// </summary>
    public override void GrantAchievement()
    {
        base.GrantAchievement();
        property.PropertyUpdatedEvent -= CheckForCondition;
    }

    /// <summary>
    /// Drops the subscription when the asset is disabled.
    /// </summary>
    protected void OnDisable()
    {
        if (property != null)
        {
            property.PropertyUpdatedEvent -= CheckForCondition;
        }
    }
}
