/*
 * At Start, gives the attached ScrollRect an initial velocity of speed on both axes.
 */
using UnityEngine;
using UnityEngine.UI;

public class SrollRectExp : MonoBehaviour {

    private ScrollRect scrollRect;
    public float speed;

    void Start()
    {
        scrollRect = transform.GetComponent<ScrollRect>();
        scrollRect.velocity = new Vector2(speed, speed);
    }
    
}
