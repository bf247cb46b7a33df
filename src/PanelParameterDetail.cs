/*
 * Edits the fields of a ModelParam through eleven slider inputs and one toggle. SwitchParam loads
 * an object into the controls; any slider or toggle change copies every control back through
 * ModifyProperty and raises OnParamChanged; SaveParam persists ParamData and requests a reload
 * through Json2Instance.
 */
using AppMain;
using CdMsg;
using System;
using UnityEngine;
using UnityEngine.UI;

public class PanelParameterDetail : MonoBehaviour
{
    /// <summary>
    /// Filled from child SliderInputField components in hierarchy order; indices 0 to 10 are bound
    /// to fixed ModelParam fields, so reordering the children remaps them.
    /// </summary>
    SliderInputField[] sliderInputs;
    public Toggle tgMoxing;
    public GameObject objMoXing;
    /// <summary>
    /// The caller's object; ModifyProperty edits it in place rather than a copy.
    /// </summary>
    ModelParam param;
    /// <summary>
    /// True while SwitchParam pushes values into the controls, whose change events would otherwise
    /// run ModifyProperty on half-loaded values.
    /// </summary>
    bool isChangingTab;
    public Action OnParamChanged;
    // Start is called before the first frame update
    void Start()
    {
        
        Init();
        // objMoXing's visibility follows the toggle, and the new state is written back as mouth_3.
        tgMoxing.onValueChanged.AddListener((bool flag) =>
        {
            objMoXing.SetActive(flag);
            ModifyProperty();
        });

        for(int i = 0; i < sliderInputs.Length; i++)
        {
            sliderInputs[i].slider.onValueChanged.AddListener((float v) =>
            {
                ModifyProperty();
            });
        }
    }

    /// <summary>
    /// Lazy so SwitchParam also works when called before Start. GetComponentsInChildren skips
    /// inactive children by default, so the sliders must be active on the first call.
    /// </summary>
    void Init()
    {
        if(sliderInputs == null)
        {
            sliderInputs = GetComponentsInChildren<SliderInputField>();
        }
    }

    public void SwitchParam(ModelParam param)
    {
        this.param = param;
        // A null param is stored as well, which makes later ModifyProperty calls do nothing.
        if (param == null) return;

        Init();

        isChangingTab = true;
        sliderInputs[0].SetValue(param.hair_1);
        sliderInputs[1].SetValue(param.hair_2);
        sliderInputs[2].SetValue(param.hair_3);

        sliderInputs[3].SetValue(param.mouth_1); 
        sliderInputs[4].SetValue(param.jawopen);
        sliderInputs[5].SetValue(param.mouth_2);
        // mouth_3 acts as a flag: only the value 1 turns the toggle on.
        tgMoxing.isOn = param.mouth_3 == 1;
        objMoXing.SetActive(tgMoxing.isOn);
        sliderInputs[6].SetValue(param.mouth_4);

        sliderInputs[7].SetValue(param.rotateLR); 
        sliderInputs[8].SetValue(param.swingLR); 
        sliderInputs[9].SetValue(param.leanForward); 
        sliderInputs[10].SetValue(param.leanBack);  
        isChangingTab = false;
    }

    public void ModifyProperty()
    {
        if (isChangingTab) return;
        if (param == null) return;
        param.hair_1 = sliderInputs[0].GetValue();
        param.hair_2 = sliderInputs[1].GetValue();
        param.hair_3 = sliderInputs[2].GetValue();

        param.mouth_1 = sliderInputs[3].GetValue(); 
        param.jawopen = sliderInputs[4].GetValue();
        param.mouth_2 = sliderInputs[5].GetValue();
        // With the toggle off, mouth_4 is forced to 0 and its slider reset, so a stored mouth_4
        // never outlives the toggle.
        if (tgMoxing.isOn)
        {
            param.mouth_3 = 1;
            param.mouth_4 = sliderInputs[6].GetValue();
        }
        else
        {
            param.mouth_3 = 0;
            param.mouth_4 = 0;
            sliderInputs[6].SetValue(0);

        }
        param.rotateLR = sliderInputs[7].GetValue(); 
        param.swingLR = sliderInputs[8].GetValue(); 
        param.leanForward = sliderInputs[9].GetValue(); 
        param.leanBack = sliderInputs[10].GetValue();


        OnParamChanged?.Invoke();
    }

    /// <summary>
    /// Saves ParamData, marks the model setup as updated and requests ParamData.Json2Instance
    /// through ProcessSender; the controls are not read here, since ModifyProperty has already
    /// copied them.
    /// </summary>
    public void SaveParam()
    {
        ParamData.Instance2Json();
        ParamData.modelSetUpdated = true;

        ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "AppMain",
            className = "ParamData",
            MethodName = "Json2Instance"
        });
    }
}
