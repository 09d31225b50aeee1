/*
 * Resizes the dash smoke particles for each charge level of the parent DashCommandReceiver, and
 * subscribes to its charge-type changes in Start. Higher levels get bigger particles, longer
 * lifetimes and a wider emission radius. Switching to None leaves the last settings in place.
 */
using UnityEngine;
using CommandPattern;
public class RamSmokeController : MonoBehaviour
{
    ParticleSystem ramSmokePS;
    DashCommandReceiver dashCommandReceiver;

    // Start is called before the first frame update
    void Start()
    {
        ramSmokePS = GetComponent<ParticleSystem>();
        dashCommandReceiver = transform.GetComponentInParent<DashCommandReceiver>();
        dashCommandReceiver.chargeType.onChargeTypeChanged += HandleChargeType;
    }

    void HandleChargeType(DashCommandReceiver.ChargeType type)
    {
        // The main and shape modules are structs that write through to the particle system, so
        // setting their fields below changes the effect without reassigning them.
        var main = ramSmokePS.main;
        var shape = ramSmokePS.shape;
        if (type == dashCommandReceiver.chargeType.None)
        {
            return;
        }
        else if(type == dashCommandReceiver.chargeType.Minimal)
        {
            main.startSize = new ParticleSystem.MinMaxCurve(0.15f, 0.2f);
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.5f, 0.65f);
            shape.radius = 0.2f;
        }
        else if (type == dashCommandReceiver.chargeType.Medium)
        {
            main.startSize = new ParticleSystem.MinMaxCurve(0.4f, 0.5f);
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.6f, 0.65f);
            shape.radius = 0.4f;
        }
        else if (type == dashCommandReceiver.chargeType.Maximum)
        {
            main.startSize = new ParticleSystem.MinMaxCurve(0.5f, 0.7f);
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.65f, 0.75f);
            shape.radius = 0.7f;
        }
    }
}
