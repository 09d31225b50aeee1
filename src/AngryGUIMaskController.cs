/*
 * Drives a GUI mask from a dash receiver's charge level. RegisterMask stores the receiver and
 * subscribes HandleChargeType to its charge-type change event. Each later change then turns the
 * mask off for None, or on with a first argument of 0.1, 0.5 or 1 as the charge rises from Minimal
 * to Maximum.
 */
using UnityEngine;

public class AngryGUIMaskController : GUIMaskController
{
    private CommandPattern.DashCommandReceiver dashCommandReceiver;
    
    public void RegisterMask(CommandPattern.DashCommandReceiver _dashCommandReceiver)
    {
        dashCommandReceiver = _dashCommandReceiver;
        dashCommandReceiver.chargeType.onChargeTypeChanged += HandleChargeType;
    }

    private void HandleChargeType(CommandPattern.DashCommandReceiver.ChargeType type)
    {
        if (type == dashCommandReceiver.chargeType.None)
        {
            DisableMask(0.5f);
        }
        else if (type == dashCommandReceiver.chargeType.Minimal)
        {
            EnableMask(0.1f, 0.5f);
        }
        else if (type == dashCommandReceiver.chargeType.Medium)
        {
            EnableMask(0.5f, 0.5f);
        }
        else if (type == dashCommandReceiver.chargeType.Maximum)
        {
            EnableMask(1, 0.5f);
        }
    }
}
