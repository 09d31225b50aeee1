using System;
using UnityEngine;

/// <summary>
/// Base of the achievement assets. Granting tells the listeners the asset's name, sprite and description.
/// </summary>
public class Achievement : ScriptableObject
{
    public Sprite sprite;
    public string description;

    public event Action<string, Sprite, string> OnAchievementAchieved;

    public virtual void GrantAchievement()
    {
        OnAchievementAchieved?.Invoke(name, sprite, description);
    }
}
