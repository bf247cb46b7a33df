// Stand-in for the UI extensions package's colour picker control (namespace UnityEngine.UI.Extensions.ColorPicker),
// with the project's additions (preset buttons btnsDefult, btnOK, btnCancel, onEditCompleted). The hue/saturation
// box and sliders are not rebuilt: the colour changes through CurrentColor and the preset buttons.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions { }

namespace UnityEngine.UI.Extensions.ColorPicker
{
    [Serializable]
    public class ColorChangedEvent : UnityEvent<Color> { }

    public class ColorPickerControl : MonoBehaviour
    {
        private Color currentColor = Color.white;

        public ColorChangedEvent onValueChanged = new ColorChangedEvent();
        /// <summary>Sent when the user finishes an edit (here: after picking a preset).</summary>
        public UnityEvent onEditCompleted = new UnityEvent();
        /// <summary>Preset swatches: a click takes the colour of the button's Image.</summary>
        public Button[] btnsDefult = new Button[0];
        public Button btnOK;
        public Button btnCancel;

        /// <summary>Setting a different colour sends onValueChanged.</summary>
        public Color CurrentColor
        {
            get { return currentColor; }
            set
            {
                if (currentColor == value) return;
                currentColor = value;
                onValueChanged.Invoke(currentColor);
            }
        }

        private void Awake()
        {
            foreach (Button button in btnsDefult)
            {
                if (button == null) continue;
                Button b = button;
                b.onClick.AddListener(() =>
                {
                    CurrentColor = b.GetComponent<Image>().color;
                    onEditCompleted.Invoke();
                });
            }
        }
    }
}
