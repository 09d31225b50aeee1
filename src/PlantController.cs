/*
 * Shakes a set of leaf objects when a subclass runs Shake as a coroutine. Awake records each
 * leaf's resting local position. Shake draws a random amplitude and offset for each leaf. Then,
 * while a progress value climbs from 0 past 1, it moves each leaf from rest along a direction away
 * from the plant centre, scaled by the shake curve. playerDirection biases that direction, and
 * ShakingCoroutine is set to null when a pass ends.
 */
using Photon.Pun;
using System.Collections;
using UnityEngine;

public abstract class PlantController : MonoBehaviourPun
{
    public GameObject[] Leaves;
    public AnimationCurve shakeCurve;
    public float period = 4f;
    public float amplitude = 2f;
    public float playerDirectionModifier = 10f;
    public Vector3 centerOffset;

    private float displacementAmount = 1f;
    private Vector3 plantCenter;
    private Vector3[] startPositions;

    protected Coroutine ShakingCoroutine;
    protected Vector3 playerDirection;

    protected virtual void Awake()
    {
        // The centre is in the plant's own local space, like the leaf positions.
        plantCenter = centerOffset;

        startPositions = new Vector3[Leaves.Length];

        for (int i = 0; i < Leaves.Length; i++)
        {
            startPositions[i] = Leaves[i].transform.localPosition;
        }
    }

    protected IEnumerator Shake()
    {
        float currentPositionOnCurve = 0;

        // A noise range of 0 makes this a copy of shakeCurve's key times and values only; tangents
        // are not carried over.
        AnimationCurve leavesMovementCurve = GetNoisedCurve(shakeCurve, 0); 

        Vector3[] randomDisplacements = GetRandomDisplacements(Leaves.Length, 1.5f);
        float[] randomAmplitudes = GetRandomAmplitudes(amplitude, Leaves.Length, 1.5f);

        while (currentPositionOnCurve <= 1.0f)
        {
            // Progress grows by frame time over period, so one pass lasts about period seconds.
            // With period 4 at 60 frames per second, each step is about 0.0042.
            currentPositionOnCurve += (Time.deltaTime % period) / period;
            displacementAmount = leavesMovementCurve.Evaluate(currentPositionOnCurve);

            for (int i = 0; i < Leaves.Length; i++)
            {
                float currentAmplitude = displacementAmount * randomAmplitudes[i];

                // The direction target starts from the leaf's current, already displaced position
                // and adds its random offset and the player bias.
                Vector3 to = Leaves[i].transform.localPosition + randomDisplacements[i]  + playerDirection * playerDirectionModifier;

                // Offsets are always applied to the rest position, so leaves do not drift, and a
                // curve value of 0 puts them back at rest.
                Leaves[i].transform.localPosition = startPositions[i] + GetDirection(plantCenter, to) * currentAmplitude;
            }

            yield return null;
        }

        ShakingCoroutine = null;

    }

    private AnimationCurve GetNoisedCurve(AnimationCurve sourceCurve, float noiseRange)
    {
        AnimationCurve newCurve = new AnimationCurve();

        for (int i=0; i < sourceCurve.length; i++)
        {
            float keyValue = sourceCurve.keys[i].value + Random.Range(-noiseRange, noiseRange);
            float keyTime = sourceCurve.keys[i].time;

            newCurve.AddKey(keyTime, keyValue);
        }

        return newCurve;
    }

    private Vector3 GetDirection(Vector3 from, Vector3 to)
    {
        return (to - from).normalized;
    }

    private Vector3[] GetRandomDisplacements(int quantity, float range)
    {
        Vector3[] displacements = new Vector3[quantity];

        for(int i = 0; i < quantity; i++)
        {
            displacements[i] = Random.insideUnitSphere * range;
        }

        return displacements;
    }

    private float[] GetRandomAmplitudes(float baseValue, int quantity, float modifierRange)
    {
        float[] amplitudes = new float[quantity];

        // Capping the spread at baseValue keeps every amplitude at zero or above. With amplitude 2
        // and a range of 1.5, each leaf gets between 0.5 and 3.5.
        modifierRange = modifierRange > baseValue ? baseValue : modifierRange;

        for(int i=0; i < quantity; i++)
        {
            float modifier = Random.Range(0, modifierRange);
            if(Random.value > 0.5f)
            {
                modifier = -modifier;
            }

            amplitudes[i] = baseValue + modifier;
        }
        return amplitudes;
    }
}
