/*
 * Reports which of a row of toggles is selected by calling OnKeySelectChanged with the lowest
 * index that is on. It does this whenever a toggle turns on and again when the component is
 * disabled, and InitTgValues sets the starting selection.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MainHotKeySettingPanel : MonoBehaviour
{
    public Toggle[] tgKeys;

    public Action<int> OnKeySelectChanged;

    // Start is called before the first frame update
    void Start()
    {
        foreach (Toggle tg in tgKeys)
        {
            tg.onValueChanged.AddListener(OnTgValueChange);
        }
    }

    private void OnDisable()
    {
        for (int i = 0; i < tgKeys.Length; i++)
        {
            if (tgKeys[i].isOn)
            {
                OnKeySelectChanged?.Invoke(i);
                break;
            }
        }
    }

    public void InitTgValues(int index)
    {
        tgKeys[index].isOn = true;
    }

    /// <summary>
    /// The toggle that fired is ignored and the scan finds the lowest index that is on: toggle 2
    /// turning on while 0 and 1 are off reports 2.
    /// </summary>
    void OnTgValueChange(bool isOn)
    {
        if (isOn)
        {
            for (int i = 0; i < tgKeys.Length; i++)
            {
                if (tgKeys[i].isOn)
                {
                    OnKeySelectChanged?.Invoke(i);
                    break;
                }
            }
        }
    }
}
