/*
 * Lazily builds a single background canvas from the uiprefab/BackgroundCanvas resource and keeps
 * it in static fields. Each setImage overload calls init first, so callers need no setup, and then
 * changes the sprite, the tint, or both on the child named Image.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackgroundCanvas {
    public static Image cur;
    public static GameObject me;
    
    static void init(){
        if(!me){
            me = Object.Instantiate(Resources.Load("uiprefab/BackgroundCanvas")) as GameObject;
            // The canvas is bound to whichever camera is Camera.main when it is created, with its
            // plane set 500 units in front of that camera.
            me.GetComponent<Canvas>().worldCamera = Camera.main;
            me.GetComponent<Canvas>().planeDistance = 500;
            cur = me.transform.Find("Image").GetComponent<Image>();
        }
    }
    
    public static void setImage(Texture2D tex) {
        init();
        if(cur){    
            // The rect covers the whole texture and the pivot is its bottom-left corner.
            Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
            cur.sprite = sprite;
        }
    }

    public static void setImage(Color color) {
        init();
        if(cur){    
            cur.color = color;
        }
    }

    public static void setImage(Texture2D tex, Color color) {
        init();
        if(cur){    
            Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
            cur.sprite = sprite;
            cur.color = color;
        }
    }

    public static void SetBkgVisiable(bool value)
    {
        // This does not call init, so the canvas must already exist from an earlier setImage call.
        me.gameObject.SetActive (value);
    }
}
