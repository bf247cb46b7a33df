/*
 * Scrolls a Text to the left while it is wider than its parent minus offset. Once it has moved
 * past its overflow it snaps back, waits delay seconds, then scrolls again. The start position and
 * area width are captured on enable, and changing the text resets the position and timer.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 标表表情编辑器背景跑马灯
/// </summary>
public class ExpMapperTextRoll : MonoBehaviour {

    public Text text;
    public float rollSpeed;
    public float delay;
    public float offset;
    public float blank;

    private string lastText;
    private bool rolling = true;
    private float timer;
    private Vector3 defPos;
    private float areaWidth;

    void OnEnable() {
        defPos = text.transform.localPosition;        
        // The width is read only here, so a resized parent is not seen until the component is
        // enabled again.
        areaWidth = transform.parent.GetComponent<RectTransform>().rect.width;
        lastText = text.text;
    }
    void OnDisable() {
        text.transform.localPosition = defPos;
        rolling = false;
        timer = 0;
    }

    void Update() {
        if(text.text != lastText) {
            text.transform.localPosition = defPos;
            timer = 0;
            lastText = text.text;
        }

        // Text that fits is never moved, and because this is checked every frame, a longer new
        // text starts scrolling.
        if(areaWidth - offset < text.rectTransform.rect.width) {
            if(rolling) {
                text.transform.localPosition += Vector3.left * rollSpeed * Time.deltaTime;
                // The reset comes after the text has moved its overflow plus blank. With a text
                // width of 300, area 200, offset 20 and blank 40, it snaps back after 300 - 180 +
                // 40 = 160 units.
                if(defPos.x - text.transform.localPosition.x > text.rectTransform.rect.width - (areaWidth - offset) + blank) {
                    text.transform.localPosition = defPos;
                    rolling = false;
                    timer = 0;
                }
            }
            // The timer is zeroed at each snap back, so the delay counts from that moment.
            timer += Time.deltaTime;
            if(timer > delay) {
                rolling = true;
            }
        }
    }
    
}
