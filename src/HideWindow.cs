/*
 * Shows a UI canvas again when the mouse pointer enters a thin strip along the left edge of the
 * screen. Hiding and showing both go through the canvas's CanvasGroup and switch alpha,
 * interaction and raycast blocking together, so a hidden canvas neither draws nor catches clicks.
 * Update only ever shows the canvas, and hiding happens only when other code calls DisableCanvas.
 */
using UnityEngine;

public class HideWindow : MonoBehaviour
{
    Vector2 _pos = Vector2.one;
    public Canvas canvas;
    public GameObject panel;
    float canvas_width, canvas_height, panel_top, panel_right;
    void Start()
    {
        canvas_width = canvas.GetComponent<RectTransform>().rect.width;     // 求得画布宽度
        canvas_height = canvas.GetComponent<RectTransform>().rect.height;   // 求得画布高度
        panel_right = panel.GetComponent<RectTransform>().rect.x + panel.GetComponent<RectTransform>().rect.width / 2;        //求的panel的中心点在右面的距离 右边为正
    }
    void Update()
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, Input.mousePosition, canvas.worldCamera, out _pos);
        // Uses raw screen pixels rather than _pos. The x value must be strictly between 0 and 20
        // and y strictly inside the screen, so a pointer at exactly x = 0 does not trigger.
        if (Input.mousePosition.x < 20 && Input.mousePosition.x > 0
            && Input.mousePosition.y < Screen.height && Input.mousePosition.y > 0)
        {
            EnableCanvas();
        }
    }

    public void DisableCanvas()
    {
        canvas.GetComponent<CanvasGroup>().alpha = 0f;
        canvas.GetComponent<CanvasGroup>().interactable = false;
        canvas.GetComponent<CanvasGroup>().blocksRaycasts = false;
    }
    public void EnableCanvas()
    {
        canvas.GetComponent<CanvasGroup>().alpha = 1f;
        canvas.GetComponent<CanvasGroup>().interactable = true;
        canvas.GetComponent<CanvasGroup>().blocksRaycasts = true;
    }

}
