/*
 * Creates a new right-click menu background from a prefab under the UI root on each call; the
 * prefab and the root found through the PureMVC mediator are looked up once and cached.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class RightMenu_manager {
    private static GameObject menu;
    private static GameObject uiroot;
    public static GameObject get()
    {
        if (!menu)
        {
            menu = Resources.Load("uiprefab/Panel_MenuBackground") as GameObject;
        }
        if (!uiroot)
        {
            IMediator mediator = Facade.Instance.RetrieveMediator("UIRootMediator");
            uiroot = mediator.ViewComponent as GameObject;
        }

        // Each call yields a new copy. SetParent keeps world position by default, so local
        // position and scale are then copied from the prefab.
        GameObject m=GameObject.Instantiate(menu);
        m.SetActive(true);
        m.transform.SetParent(uiroot.transform);
        m.transform.localPosition = menu.transform.localPosition;
        m.transform.localScale = menu.transform.localScale;

        return m;
    }
}
