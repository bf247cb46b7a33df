/*
 * On start, initializes the action system and plays the chosen action index on this object's
 * Animator.
 */
using UnityEngine;
using UnityEngine.Events;

public class testAction : MonoBehaviour
{
    public int index;
    void Start()
    {
        AppMain.ActionManager.init();
        AppMain.ActionManager.playAction(GetComponent<Animator>(),index);
    }
}
