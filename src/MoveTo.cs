/*
 * Steers an object along a navmesh path by turning it with SimpleRotate commands; it does not use
 * a NavMeshAgent. CalculatePath refreshes the path at most every pathCalculationPediod seconds and
 * stores whether the target is on a lower level. TurnTowardsPath steers toward the next corner of
 * that path. Jump uses the stored flag to steer toward a fixed point for 1.25 seconds. PathLength
 * measures the last stored path.
 */
using System.Collections;
using System.Collections.Generic;
using CommandPattern;
using UnityEngine;
using UnityEngine.AI;

public class MoveTo : MonoBehaviour
{
    public float rotateSpeed = 150f;
    public float pathCalculationPediod = .5f;

    public bool showPath;

    private SimpleRotate rotateLeft;
    private SimpleRotate rotateRight;

    private NavMeshPath path;
    private float timeSinceLastPathCalculation;
    private bool wantsToGoDown;

    // Start is called before the first frame update
    void Start()
    {

        path = new NavMeshPath();
        // rotateSpeed is copied as a float here, so later changes to the field do not reach these
        // commands.
        rotateLeft = new SimpleRotate(gameObject, SimpleRotate.Direction.left, rotateSpeed);
        rotateRight = new SimpleRotate(gameObject, SimpleRotate.Direction.right, rotateSpeed);
    }

    public void CalculatePath(Transform target, bool onLowerLevel)
    {
        // The timer starts at 0, so the first call computes nothing and the path stays without
        // corners until 0.5 seconds have built up.
        if (timeSinceLastPathCalculation >= pathCalculationPediod)
        {
            NavMeshHit hitPoint;
            // The target must be within 1 unit of the navmesh. If not, nothing is computed and the
            // next call tries again.
            bool targetOnNavMesh = NavMesh.SamplePosition(target.position, out hitPoint, 1f, NavMesh.AllAreas);
            if (targetOnNavMesh)
            {

                //Finding path to player - base result
                if (NavMesh.CalculatePath(transform.position, hitPoint.position, NavMesh.AllAreas, path))
                {
                    // The timer resets only when a path was found, so failed attempts are retried
                    // on the next call.
                    timeSinceLastPathCalculation = 0;
                }
                else
                {
                    //If player is not accesible (no navmesh where he stands) - get the closest point on the outskirts of navmesh and replace the target
                    bool edgePointFound = NavMesh.FindClosestEdge(transform.position, out hitPoint, NavMesh.AllAreas);
                    // The edge searched for is the one nearest this object, not the target.
                    if (edgePointFound)
                    {
                        if (NavMesh.CalculatePath(transform.position, hitPoint.position, NavMesh.AllAreas, path))
                        {
                            timeSinceLastPathCalculation = 0;
                        }
                        else
                        {
                            // The last fallback is a path to the world origin.
                            if (NavMesh.CalculatePath(transform.position, Vector3.zero, NavMesh.AllAreas, path))
                            {
                                timeSinceLastPathCalculation = 0;
                            }
                        }

                    }
                    else
                    {
                        // With no edge found, the object turns left by one step.
                        rotateLeft.Execute();
                    }

                }
            }
        }

        // The timer grows by scaled time on every call, including the call that reset it.
        timeSinceLastPathCalculation += Time.deltaTime;
        wantsToGoDown = onLowerLevel;

    }

    public void TurnTowardsPath()
    {
        if (path != null)
        {
            // Corner 0 is the current position, so at least two corners are needed for a next
            // waypoint.
            if (path.corners.Length >= 2)
            {
                // Steering stops within 0.5 units of the final corner.
                if (Vector3.Distance(transform.position, path.corners[path.corners.Length - 1]) > 0.5f)
                {
                    Navigate(path.corners[1]);
                }
            }
        }

    }

    public IEnumerator Jump(Vector3 target)
    {
        // Only a preceding CalculatePath call that flagged the lower level makes a jump steer.
        // Otherwise the coroutine ends at once.
        if (wantsToGoDown)
        {
            float jumpTime = 1.25f;
            while (jumpTime > 0f)
            {
                Navigate(target);
                // Unscaled time keeps the jump at 1.25 real seconds even while the time scale is
                // lowered.
                jumpTime -= Time.unscaledDeltaTime;
                yield return null;
            }
        }
    }
    public void OnDrawGizmos()
    {
        if (showPath)
        {
            // Gizmos draw only while the game is running.
            if (path != null && path.corners.Length >= 2 && GameplayController.Instance.gameState == GameplayController.GameState.GameRunning)
            {
                Gizmos.color = Color.blue;
                Gizmos.DrawSphere(path.corners[1], 0.3f);

                // Lines start at the object itself and run through every corner.
                Vector3 previousCorner = transform.position;
                for (int i = 0; i < path.corners.Length; i++)
                {
                    Gizmos.color = Color.cyan;

                    Gizmos.DrawLine(previousCorner, path.corners[i]);
                    previousCorner = path.corners[i];
                }
            }
        }
    }

    public float PathLength()
    {
        float pathLength = 0;
        // Paths with fewer than two corners measure 0.
        if (path.corners.Length >= 2)
        {
            for (int i = 0; i < path.corners.Length - 1; i++)
            {
                pathLength += Vector3.Distance(path.corners[i], path.corners[i + 1]);
            }
        }
        return pathLength;
    }

    private void Navigate(Vector3 target)
    {
        // The angle is measured from the target direction to the forward vector. A target 30
        // degrees to the left gives +30, so the object turns left.
        float angleToTarget = Vector3.SignedAngle(target - transform.position, transform.forward, transform.up);

        // Angles within ±10 degrees cause no turn, so the object does not jitter when roughly on
        // course.
        if (angleToTarget > 10)
        {
            rotateLeft.Execute();
        }

        else if (angleToTarget < -10)
        {
            rotateRight.Execute();
        }
    }
}
