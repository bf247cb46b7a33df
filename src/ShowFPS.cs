using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The frame-rate overlay switched from the settings panel (by FunCall, in the process that renders
/// the role). The first switch-on creates it; it shows the frames per second of each half second
/// in the top-left corner.
/// </summary>
public class ShowFPS : MonoBehaviour
{
    private static ShowFPS instance;
    private Text label;
    private int frames;
    private float elapsed;

    public static void SwitchShowFPS(bool show)
    {
        if (instance == null)
        {
            if (!show)
            {
                return;
            }
            GameObject go = new GameObject("ShowFPS");
            DontDestroyOnLoad(go);
            go.AddComponent<Canvas>();
            instance = go.AddComponent<ShowFPS>();
        }
        instance.gameObject.SetActive(show);
    }

    void Awake()
    {
        GameObject textObj = new GameObject("Text", typeof(RectTransform));
        textObj.transform.SetParent(transform, false);
        label = textObj.AddComponent<Text>();
        label.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        label.color = Color.green;
        RectTransform rect = label.rectTransform;
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0, 1);
        rect.anchoredPosition = new Vector2(10, -10);
        rect.sizeDelta = new Vector2(160, 30);
    }

    void Update()
    {
        frames++;
        elapsed += Time.deltaTime;
        if (elapsed >= 0.5f)
        {
            label.text = string.Format("FPS: {0:F1}", frames / elapsed);
            frames = 0;
            elapsed = 0;
        }
    }
}
