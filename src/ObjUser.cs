using UnityEngine;

/// <summary>
/// The user entry of the side menu (PanelLeftView.objUser); it has no script behaviour of its own.
/// </summary>
public class ObjUser : MonoBehaviour
{
}
