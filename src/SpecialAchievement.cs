/*
 * Achievement asset type created from the Assets menu; granting does what the base class does.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "NewSpecialAchievement", menuName = "Achievements/SpecialAchievement")]
public class SpecialAchievement : Achievement
{
    public override void GrantAchievement()
    {
        base.GrantAchievement();
    }
}
