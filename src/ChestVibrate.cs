/*
 * Moves this object's local position every frame by two sine offsets: a vertical sway driven by
 * elapsed time and a sideways sway driven by how far its world x has moved from where it started.
 */
using UnityEngine;

public class ChestVibrate : MonoBehaviour
{
    public float amplitude = 0.3f; // 振幅
    public float velocity = 0.18f; // 速度（这里应该是角速度，决定着单位时间内振动的次数）

    public float x_amplitude = 1f;
    public float x_velocity = 0.5f;

    private float timeSpend = 0.0f;
    private Vector3 currTipPos;
    private Transform trs;
    private Vector3 originPos;

    private float originX;


    // Start is called before the first frame update
    void Start()
    {
        trs = transform;
        originPos = transform.localPosition;
        originX = gameObject.transform.position.x;
    }

    // Update is called once per frame
    void Update()
    {
        timeSpend += Time.deltaTime;
        
        // Frequency is velocity cycles per second, so 0.18 gives about one swing every 5.6 s,
        // peaking at 0.3 units.
        float z = Mathf.Sin(2 * Mathf.PI * timeSpend * velocity) * amplitude;
        float x = Mathf.Sin(2 * Mathf.PI * (trs.position.x - originX) * x_velocity) * x_amplitude;
        // The vertical offset goes into local y, and both offsets are added to the starting local
        // position rather than accumulated.
        trs.localPosition = originPos + new Vector3(x, z, 0);
        Debug.Log("trs.position.x: " + trs.position.x);
    }

    public void CallUpdate() {
        Update();
    }
}
