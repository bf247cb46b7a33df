/*
 * A MonoBehaviour with no fields and only an empty constructor.
 */
using UnityEngine;
using UnityEngine.UI;
public class PanelRecordExpView : MonoBehaviour
{

    public PanelRecordExpView()
    {
    }
}
