/*
 * Drives a Live2D Cubism model from AIHandler face data. Each Update, unless mapping, it looks up
 * every model parameter by Id, accepting both the CamelCase and the upper-case underscore forms,
 * and sets it from expression coefficients and head angles. While isMapping is true, it instead
 * resets every parameter to its default each frame and, if PlayExpBlendShape chose one, raises
 * that parameter to the configured max_v. Start caches the parameters, and resetParam and the
 * mapping branch call Start again when the cache is empty.
 */
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class live2Ddrive : MonoBehaviour
{
    /// <summary>
    /// Filled by Start. The tracking branch of Update reads it without a null check, relying on
    /// Unity calling Start before the first Update.
    /// </summary>
    private CubismParameter[] Parameters { get; set; }

    private CubismPart[] Parts;

    /// <summary>
    /// -1 means no expression is chosen. Otherwise it indexes both Parameters and the role's bsInfo
    /// table, so the two must line up.
    /// </summary>
    private int expIndex = -1;

    // public drive params
    [HideInInspector]
    public AppMain.Live2DRole live2DRole;//驱动配置
    [HideInInspector]
    public bool isMapping;//是否映射中

    private void Start()
    {
        Parameters = this.FindCubismModel(true).Parameters;
        Parts = this.FindCubismModel(true).Parts;
    }

    /// <summary>
    /// Restores every parameter to its default value, initializing the cache first if Start has not
    /// run, then calls Save on the model.
    /// </summary>
    public void resetParam() {
        if (Parameters == null)
        {
            Start();
        }
        foreach (var param in Parameters)
        {
            param.Value = param.DefaultValue;
        }

        this.FindCubismModel(true).Save();
        return;
    }

    private void Update()
    {
        if (!isMapping)
        {
            // Always reads face slot 0, whatever the role's config says.
            var curInfo_face = AIHandler.cur_info[0];
            foreach (var param in Parameters)
            {
                if (param.Id == "ParamEyeROpen" || param.Id == "PARAM_EYE_R_OPEN")
                {
                    // Eye openness is the inverse of a blink coefficient: a blink of 0.7 opens the
                    // eye to 0.3.
                    param.Value = 1 - curInfo_face.expressions[9];
                }
                else if (param.Id == "ParamEyeLOpen" || param.Id == "PARAM_EYE_L_OPEN")
                {
                    param.Value = 1 - curInfo_face.expressions[8];
                }
                else if (param.Id == "ParamBrowRY" || param.Id == "PARAM_BROW_R_Y")
                {
                    // Brow height combines three coefficients and is not clamped here: with
                    // expressions[1] = 0.2 and [2] and [4] at 0, the value is 1 - (-0.2) = 1.2.
                    param.Value = 1 - (-curInfo_face.expressions[1] + curInfo_face.expressions[2] + curInfo_face.expressions[4]);
                }
                else if (param.Id == "ParamBrowLY" || param.Id == "PARAM_BROW_L_Y")
                {
                    param.Value = 1 -(-curInfo_face.expressions[0] + curInfo_face.expressions[2] + curInfo_face.expressions[3]);
                }
                else if (param.Id == "ParamEyeBallX" || param.Id == "PARAM_EYE_BALL_X")
                {
                    // Eyeball position is the difference of two opposing coefficients, which gives
                    // a signed value.
                    param.Value = curInfo_face.expressions[14] - curInfo_face.expressions[12];
                }
                else if (param.Id == "ParamEyeBallY" || param.Id == "PARAM_EYE_BALL_Y")
                {
                    param.Value = curInfo_face.expressions[16] - curInfo_face.expressions[10];
                }
                else if (param.Id == "ParamMouthOpenY" || param.Id == "PARAM_MOUTH_OPEN_Y")
                {
                    // Mouth opening is doubled, so a coefficient of 0.4 gives 0.8.
                    param.Value = curInfo_face.expressions[24] * 2;
                }
                else if (param.Id == "ParamMouthForm" || param.Id == "PARAM_MOUTH_FORM")
                {
                    // Smile coefficients push the form up at 0.8 weight and frown coefficients
                    // pull it down at full weight: smiles of 0.5 each and no frown give 0.8.
                    param.Value = (curInfo_face.expressions[43] + curInfo_face.expressions[44]) * 0.8f - (curInfo_face.expressions[29] + curInfo_face.expressions[30]) * 1;
                }
                else if (param.Id == "ParamAngleX" || param.Id == "PARAM_ANGLE_X")
                {
                    // Head angles arrive in radians and are converted to degrees.
                    param.Value = Mathf.Rad2Deg * curInfo_face.extend_exps[0];
                }
                else if (param.Id == "ParamAngleY" || param.Id == "PARAM_ANGLE_Y")
                {
                    param.Value = Mathf.Rad2Deg * curInfo_face.extend_exps[1];
                }
                else if (param.Id == "ParamAngleZ" || param.Id == "PARAM_ANGLE_Z")
                {
                    param.Value = Mathf.Rad2Deg * curInfo_face.extend_exps[2];
                }
                else if (param.Id == "ParamBodyAngleX" || param.Id == "PARAM_BODY_ANGLE_X")
                {
                    // The body follows the head at 30 percent: 0.5 rad gives about 8.6 degrees.
                    param.Value = Mathf.Rad2Deg * curInfo_face.extend_exps[0] * 0.3f;
                }
                else if (param.Id == "ParamBodyAngleY" || param.Id == "PARAM_BODY_ANGLE_Y")
                {
                    param.Value = Mathf.Rad2Deg * curInfo_face.extend_exps[1] * 0.3f;
                }
                else if (param.Id == "ParamBodyAngleZ" || param.Id == "PARAM_BODY_ANGLE_Z")
                {
                    param.Value = Mathf.Rad2Deg * curInfo_face.extend_exps[2] * 0.3f;
                }

            }
        }
        else {
            if (Parameters == null) {
                Start();
            }
            // Each frame in mapping mode starts from the defaults, so only the chosen expression
            // differs from the neutral pose.
            foreach (var param in Parameters)
            {
                param.Value = param.DefaultValue;
            }
            if (expIndex >= 0) {
                // The same index selects both the parameter and its table entry's max_v.
                Parameters[expIndex].Value = live2DRole.runtimeConfigInfo.bsInfo[expIndex].max_v; 
            }    
        }
    }
    // perserve code
    private float CalValue(AIHandler.KsFaceInfo info, AppMain.ExpExpansion expExpand)
    {
        // Builds an arithmetic expression by formatting expExpand.cal with one to four values
        // picked by expIndex, taken from expressions for the Normal type and from extend_exps
        // otherwise, then evaluates it with DataTable.Compute. For example, cal "{0}*2" with a
        // value of 0.3 becomes "0.3*2" and returns 0.6.
        System.Data.DataTable dt = new System.Data.DataTable();
        string readyToDo = "";
        if (expExpand.expIndex.Count == 1)
        {
            if (expExpand.type == AppMain.ExpType.Normal)
            {
                readyToDo = string.Format(expExpand.cal, info.expressions[expExpand.expIndex[0]]);
            }
            else
            {
                readyToDo = string.Format(expExpand.cal, info.extend_exps[expExpand.expIndex[0]]);
            }
        }
        else if (expExpand.expIndex.Count == 2)
        {
            if (expExpand.type == AppMain.ExpType.Normal)
            {
                readyToDo = string.Format(expExpand.cal, info.expressions[expExpand.expIndex[0]], info.expressions[expExpand.expIndex[1]]);
            }
            else
            {
                readyToDo = string.Format(expExpand.cal, info.extend_exps[expExpand.expIndex[0]], info.extend_exps[expExpand.expIndex[1]]);
            }
        }
        else if (expExpand.expIndex.Count == 3)
        {
            if (expExpand.type == AppMain.ExpType.Normal)
            {
                readyToDo = string.Format(expExpand.cal, info.expressions[expExpand.expIndex[0]], info.expressions[expExpand.expIndex[1]], info.expressions[expExpand.expIndex[2]]);
            }
            else
            {
                readyToDo = string.Format(expExpand.cal, info.extend_exps[expExpand.expIndex[0]], info.extend_exps[expExpand.expIndex[1]], info.extend_exps[expExpand.expIndex[2]]);
            }
        }
        else if (expExpand.expIndex.Count == 4)
        {
            if (expExpand.type == AppMain.ExpType.Normal)
            {
                readyToDo = string.Format(expExpand.cal, info.expressions[expExpand.expIndex[0]], info.expressions[expExpand.expIndex[1]], info.expressions[expExpand.expIndex[2]], info.expressions[expExpand.expIndex[3]]);
            }
            else
            {
                readyToDo = string.Format(expExpand.cal, info.extend_exps[expExpand.expIndex[0]], info.extend_exps[expExpand.expIndex[1]], info.extend_exps[expExpand.expIndex[2]], info.extend_exps[expExpand.expIndex[3]]);
            }
        }
        bool result;

        float value;
        object obj = dt.Compute(readyToDo, "false");
        // A result that does not parse as a float yields 0.
        result = float.TryParse(obj.ToString(), out value);
        if (!result)
        {
            return 0;
        }
        return value;
    }

    public void PlayExpBlendShape(int index) {
        // Takes effect only in the mapping branch of Update; the tracking branch ignores it.
        expIndex = index;
    }
}
