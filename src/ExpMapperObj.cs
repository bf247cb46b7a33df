/*
 * On Start, subscribes the two play buttons' clicks and the shape dropdown's value change to this
 * component's handlers. The button, text and dropdown fields must be assigned before Start runs.
 */
using AppMain;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.UI;

public class ExpMapperObj : MonoBehaviour
{
    public Button btnPlay1;
    public Button btnPlay2;
    public Text textExp;
    public Dropdown dpShape;

    void Start()
    {
        btnPlay1.onClick.AddListener(OnBtnPlay1Click);
        btnPlay2.onClick.AddListener(OnBtnPlay2Click);
        dpShape.onValueChanged.AddListener(OnDpShapeSelectChanged);
    }

    public void InitMapperObj()
    { }

    public void OnBtnPlay1Click()
    { }

    public void OnBtnPlay2Click()
    { }

    public void OnDpShapeSelectChanged(int idnex)
    { }
}
