/*
 * Sets a Text's string and widens this object's RectTransform to the summed glyph advances of that
 * string at the Text's font size, plus 20, keeping the current height.
 */
using UnityEngine.UI;
using UnityEngine;

/// <summary>
/// 自适应文本区域长度
/// </summary>
public class TextAutoExpand : MonoBehaviour {

    public Text text;
    
    public void SetText(string str) {
        text.text = str;
        var sizeDelta = transform.GetComponent<RectTransform>().sizeDelta;
        float width = GetStrWidth(str);
        transform.GetComponent<RectTransform>().sizeDelta = new Vector2(width + 20, sizeDelta.y);
    }

    float GetStrWidth(string str) {
        var font = text.font;
        var fontsize = text.fontSize;
        // The characters must be requested in the font texture at this size first so that
        // GetCharacterInfo has data for them.
        font.RequestCharactersInTexture(str, fontsize, FontStyle.Normal);
        float width = 0;
        CharacterInfo info;
        for (int i = 0; i < str.Length; i++) {
            font.GetCharacterInfo(str[i], out info, fontsize);
            // For example, three glyphs with an advance of 10 each sum to 30, so SetText makes the
            // rect 50 wide.
            width += info.advance;
        }
        return width;
    }

    float GetStrWidth(string str, out int limitIndex, float widthLimit = float.MaxValue) {
        var font = text.font;
        var fontsize = text.fontSize;
        font.RequestCharactersInTexture(str, fontsize, FontStyle.Normal);
        float width = 0;
        limitIndex = 0;
        CharacterInfo info;
        for (int i = 0; i < str.Length; i++) {
            font.GetCharacterInfo(str[i], out info, fontsize);
            width += info.advance;
            // limitIndex ends as the last index whose running width is still under widthLimit.
            // With the default limit that is the final index, and it stays 0 for an empty string.
            if (width < widthLimit) {
                limitIndex = i;
            }
        }
        return width;
    }
}
