/*
 * Loads the uiprefab/CustomToggle prefab once into a static cache and returns a new, active clone
 * on each call.
 */
using UnityEngine;
using PureMVC.Patterns;
using PureMVC.Interfaces;


public class CustomToggle_manager {
    static GameObject toggle;
    public static GameObject get()
    {
        
        if (!toggle)
        {
            toggle = Resources.Load("uiprefab/CustomToggle") as GameObject;
        }
        GameObject obj = GameObject.Instantiate(toggle);
        obj.SetActive(true);
        return obj;
    }
}
