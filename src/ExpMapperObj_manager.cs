/*
 * Loads the uiprefab/ExpMapperObj prefab once, keeps it in a static field, and returns a new
 * active clone per call.
 */
using UnityEngine;
using PureMVC.Patterns;
using PureMVC.Interfaces;


public class ExpMapperObj_manager
{
    static GameObject obj;
    public static GameObject get()
    {

        if (!obj)
        {
            obj = Resources.Load("uiprefab/ExpMapperObj") as GameObject;
        }
        GameObject newObj = GameObject.Instantiate(obj);
        newObj.SetActive(true);
        return newObj;
    }
}
