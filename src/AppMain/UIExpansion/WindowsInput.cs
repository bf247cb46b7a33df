/*
 * Supplies input to the BaseInputModule on the same GameObject: Awake installs itself as that
 * module's inputOverride, and mousePosition reports Input.mousePosition with z dropped.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace AppMain.UIExpansion
{
    public class WindowsInput : BaseInput
    {
        protected override void Awake()
        {
            var MouseInputModule = GetComponent<BaseInputModule>();
            if (MouseInputModule)
            {
                MouseInputModule.inputOverride = this;
            }
        }

        public override Vector2 mousePosition
        {
            get { return new Vector2(Input.mousePosition.x, Input.mousePosition.y); }
        }
    }
}
