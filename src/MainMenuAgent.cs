/*
 * Makes a menu character wander. Start caches the NavMeshAgent and child Animator and starts a
 * loop that sends the agent to a random nearby NavMesh point every few seconds. Update fires the
 * idle or running trigger once each time the agent reaches or leaves its destination, with
 * IsRunning tracking which one was fired last.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using System;

public class MainMenuAgent : MonoBehaviour
{
    NavMeshAgent agent;
    Animator animator;
    bool IsRunning;
    public float DirectionSwitchDelay = 4f;
    
    // Start is called before the first frame update
    void Start()
    {
        agent = GetComponent<NavMeshAgent>();
        animator = GetComponentInChildren<Animator>();
        animator.SetTrigger("running");
        IsRunning = true;
        StartCoroutine(AgentWalk());
    }

    // Update is called once per frame
    void Update()
    {
        if(!agent.enabled) { return; }

        // Unity's Vector3 equality allows only a tiny tolerance, so idle is triggered only when
        // the agent stands almost exactly on its destination.
        if(transform.position == agent.destination && IsRunning)
        {
            animator.SetTrigger("idle");
            IsRunning = false;
            return; 
        }

        if(transform.position != agent.destination && !IsRunning)
        {
            animator.SetTrigger("running");
            IsRunning = true;
            return;
        }
    }

    public Vector3 RandomNavmeshLocation(float radius)
    {
        Vector3 randomPosition = UnityEngine.Random.insideUnitSphere * radius;
        randomPosition += transform.position;

        NavMeshHit hit;
        Vector3 finalPosition = Vector3.zero;
        // Area mask 1 samples only the first NavMesh area; when no point lies within radius, the
        // world origin is returned.
        if(NavMesh.SamplePosition(randomPosition, out hit, radius, 1))
        {
            finalPosition = hit.position;
        }
        
        return finalPosition;
    }

    IEnumerator AgentWalk()
    {
        while(true)
        {
            this.agent.destination = RandomNavmeshLocation(UnityEngine.Random.Range(7f, 11f));
            yield return new WaitForSeconds(DirectionSwitchDelay);

            // The first wait uses the inspector value; later waits are drawn between 3 and 12
            // seconds.
            DirectionSwitchDelay = UnityEngine.Random.Range(3f, 12f);
        }
    }

}   
