using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Custom title bar: Awake hides the native title bar, and Start keeps the parent alive across
/// scene loads and wires minimize, maximize, restore and close. Dragging runs on a worker thread
/// that calls DragWindow while a shared flag stays set.
/// </summary>
public class TopBar : MonoBehaviour
{
    public Button btnMinimize, btnNormal, btnMaximize,btnClose;

    private Thread thread;
    /// <summary>
    /// Static and volatile so the worker thread sees the mouse-up write and leaves its loop.
    /// </summary>
    private static volatile bool isDrag=false;

	private void Awake()
	{
        WindowsTools.HideTitleBar();
    }

	void Start()
    {
        DontDestroyOnLoad(transform.parent.gameObject);
        btnMinimize.onClick.AddListener(onMinimize);
        btnMaximize.onClick.AddListener(onMaximize);
        btnNormal.onClick.AddListener(onNormal);
        btnClose.onClick.AddListener(onClose);
        EventListener.Get(gameObject).onMouseDown = (e) => {
            isDrag = true;
            thread = new Thread(Dragging);
            thread.Start();
        };
        EventListener.Get(gameObject).onMouseUp = (e) => {
            isDrag = false;
        };
    }

    void Dragging()
    {
        // Polls the flag on every pass, so the thread ends on its own soon after mouse-up.
        while (isDrag)
        {
            WindowsTools.DragWindow(WindowsTools.ThisWnd);
        }
    }

    void onMinimize()
    {
        WindowsTools.ShowWindow(WindowsTools.ThisWnd, (int)WindowsTools.SW.SW_SHOWMINIMIZED);
    }

    void onMaximize()
    {
        // Maximize and restore swap which of the two buttons is visible, so only one is shown at a
        // time.
        btnMaximize.gameObject.SetActive(false);
        btnNormal.gameObject.SetActive(true);
        WindowsTools.ShowWindow(WindowsTools.ThisWnd, WindowsTools.SW_MAXIMIZE);
    }

    void onNormal()
    {
        btnMaximize.gameObject.SetActive(true);
        btnNormal.gameObject.SetActive(false);
        WindowsTools.ShowWindow(WindowsTools.ThisWnd, WindowsTools.SW_NORMAL);
    }

    void onClose()
    {
        Application.Quit();
    }
}
