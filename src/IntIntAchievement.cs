/*
 * Grants an achievement only when a whole list of int conditions holds at once, each condition
 * bound to its own property. An update from any bound property re-checks every condition, and the
 * grant unsubscribes from all of them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewIntIntAchievement", menuName = "Achievements/IntIntAchievement")]
public class IntIntAchievement : Achievement
{
    [SerializeField] private List<Condition> conditions;
    
    /// <summary>
    /// Pairs properties with conditions by index; properties beyond the number of conditions are
    /// ignored.
    /// </summary>
    public void SetProperties(List<AchievementProperty<int>> properties)
    {
        for (int i = 0; i < properties.Count; i++)
        {
            if (i < conditions.Count)
            {
                conditions[i].property = properties[i];
                conditions[i].property.PropertyUpdatedEvent += CheckForCondition;
            }
        }
    }

    /// <summary>
    /// Stops at the first failing condition. For example, with kills &gt;= 3 and deaths &lt;= 1, a
    /// match of 4 kills and 2 deaths fails on the second condition, and an empty list grants
    /// immediately.
    /// </summary>
    public void CheckForCondition()
    {
        for (int i = 0; i < conditions.Count; i++)
        {
            if (!conditions[i].CheckCondition())
            {
                return;
            }
        }
        
        GrantAchievement();
    }

    public override void GrantAchievement()
    {
        base.GrantAchievement();
        for (int i = 0; i < conditions.Count; i++)
        {
            conditions[i].property.PropertyUpdatedEvent -= CheckForCondition;
        }
    }

    protected void OnDisable()
    {
        for (int i = 0; i < conditions.Count; i++)
        {
            if (conditions[i].property != null)
            {
                conditions[i].property.PropertyUpdatedEvent -= CheckForCondition;
            }
        }
    }
    
}

/// <summary>
/// A single threshold test on one property, inclusive in both directions.
/// </summary>
[Serializable]
public class Condition
{
    public bool greaterThan;
    public int comparisonValue;
    public AchievementProperty<int> property;

    public bool CheckCondition()
    {
        return greaterThan ? property.value >= comparisonValue : property.value <= comparisonValue;
    }
}
