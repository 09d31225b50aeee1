/*
 * Each frame puts the object on the line from its parent to the camera, at most 1 unit from the
 * parent, facing the camera and then turned 180 degrees.
 */
using UnityEngine;

public class CameraFacer : MonoBehaviour
{
    public Transform parent;
    // Update is called once per frame
    void Update()
    {

        transform.LookAt(Camera.main.transform);
        transform.position = Vector3.MoveTowards(parent.position, Camera.main.transform.position, 1);
        transform.Rotate(transform.right, 180);
    }
}
