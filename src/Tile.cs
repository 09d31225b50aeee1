/*
 * A fracturable floor tile that collapses some time after it cracks. Start adds a Chunk component
 * to each child that carries a FracturedChunk. The StartCracking RPC swaps in the crack material
 * and starts a countdown in Update, which runs faster the more mass ModifyMassAbove has recorded
 * on top. Collapse is called once timeToFall reaches zero.
 */
using UnityEngine;
using Photon.Pun;

public class Tile : MonoBehaviourPun
{
    public float timeToFall = 10;
    public float destructionTimeSpeedupPerKg = 0.01f;
    private FracturedObject fracturedObjectComponent;
    public Material crackMaterial;

    private float massAbove;
    private bool isCracked;

    // Start is called before the first frame update
    void Start()
    {
        fracturedObjectComponent = GetComponent<FracturedObject>();
        foreach (Transform child in transform)
        {
            if (child.gameObject.GetComponent<FracturedChunk>())
            {
                child.gameObject.AddComponent<Chunk>();
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (isCracked)
        {
            if (timeToFall > 0)
            {
                // The countdown speeds up in proportion to the mass above; with 100 kg above and
                // the default 0.01, time drains at twice the normal rate, so the default 10
                // seconds lasts about 5.
                timeToFall -= Time.deltaTime * (1 + massAbove * destructionTimeSpeedupPerKg);
            }
            else
            {
                Collapse();
            }
        }
    }

    [PunRPC]
    public void StartCracking()
    {
        fracturedObjectComponent.SingleMeshObject.GetComponent<Renderer>().material = crackMaterial;
        isCracked = true;
    }

    public void Collapse()
    {
        fracturedObjectComponent.CollapseChunks();
    }

    public void ModifyMassAbove(float mass)
    {
        // Positive values add mass and negative values remove it; the total is read only while the
        // tile is cracked.
        massAbove += mass;
    }
}
