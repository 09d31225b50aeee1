using System;

/// <summary>
/// A tracked value shared by the achievements that test it; every SetValue tells them to check again.
/// </summary>
public class AchievementProperty<T>
{
    public T value;

    public event Action PropertyUpdatedEvent;

    public void SetValue(T newValue)
    {
        value = newValue;
        PropertyUpdatedEvent?.Invoke();
    }
}
