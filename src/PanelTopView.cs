/*
 * Pressing the mouse on this object starts a thread that calls DragWindow in a loop, and releasing
 * the mouse aborts that thread.
 */
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class PanelTopView : MonoBehaviour
{
    private Thread thread;

    public Button btnMinisize;
    public Button btnClose;

    // Start is called before the first frame update
    void Start()
    {
        EventListener.Get(gameObject).onMouseDown = (e) => {
            thread = new Thread(Dragging);
            thread.Start();
        };
        EventListener.Get(gameObject).onMouseUp = (e) => {
            thread.Abort();
        };
    }

    void Dragging()
    {
        
        // The loop has no exit of its own; it ends only when the mouse-up handler aborts the
        // thread.
        while (true)
        {
            WindowsTools.DragWindow(WindowsTools.ThisWnd);
        }
    }
}
