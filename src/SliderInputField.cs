/*
 * Keeps a Slider and an InputField in step. Moving the slider writes its truncated integer into
 * the field, and a parsed typed number is clamped to the slider range and pushed to the slider.
 * SetValue and GetValue map between the min..max range and a 0..100 slider scale, and an optional
 * marker is anchored at init.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderInputField : MonoBehaviour {

	public Text title;
	public Slider slider;
	public InputField input;
    public RectTransform defHandle;

	public float min;
	public float max = 1;
	public float init;

	float TOLERANCE = 0.00001f;
	
	void Start () {
		slider.onValueChanged.AddListener ((v) => {
			input.text = ((int)v).ToString ();
		});
		input.onValueChanged.AddListener ((v) => {
			float f;
			if (float.TryParse (v, out f)) {
				float clamped = Mathf.Clamp(f, slider.minValue, slider.maxValue);
				if (f != clamped) {
					f = clamped;
                    // The text is rewritten only when clamping changed the typed value.
                    input.text = ((int)f).ToString();
				}
                slider.value = f;
			}
		});

        if (defHandle != null&& defHandle.gameObject.activeInHierarchy) {
            // With min 0, max 1 and init 0.25, both anchors sit at x 0.25 and span the full
            // height.
            var v = (init - min) / (max - min);
            defHandle.anchorMin = Vector2.right * v;
            defHandle.anchorMax = Vector2.right * v + Vector2.up;
        }
    }
	
    public void SetValue(float value) {
        // The value is turned into a 0..100 position. With min 0, max 2 and value 1 this gives 50,
        // which differs from 1, so the slider gets 50 and the field shows 50.
        var sliderValue = Mathf.Clamp((value - min) / (max - min) * 100, slider.minValue, slider.maxValue);
        if (System.Math.Abs(value - sliderValue) > TOLERANCE) {
            value = sliderValue;
        }
        slider.value = value;
        input.text = ((int)value).ToString();
    }

    public float GetValue() {
        return (max - min) * slider.value / 100 + min;   
    }
}
