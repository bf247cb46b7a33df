/*
 * Holds the serializable per-model configuration that links the model's blendshapes to expression
 * templates. BsQudongElement stores the mesh and blendshape indices and names, plus the bias, gain
 * and min/max values used in the calculation. RuntimeConfig gathers these entries with the
 * template-to-model map list and the expansion entries. Clone deep-copies the configuration
 * through a JSON round trip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AppMain
{
    /// <summary>
    /// Precess.
    /// </summary>
	[Serializable]
    public class BsQudongElement
    {
        public int idx_mesh;                //保存Mesh索引，存储顺序可能和运行时顺序不一致，所以需要重新匹配bs
        public int idx_bs_in_mesh;              //使用运行时mesh的bs顺序索引
        public string mesh_name;         //运行时mesh的名字
        public string bs_name;          //使用运行时mesh的bs名称

        public int idx_bs_use;             //保存该BlendShape在道具运行时的数据索引
        public float bias;                  //计算参数
        public float gain;                  //计算参数
        public float min_v;
        public float max_v;               //计算参数（限制输出最小、最大值
    };

    /// <summary>
    /// Runtime configuration.
    /// </summary>
	[Serializable]
    public class RuntimeConfig
    {
        public List<BsQudongElement> bsInfo;
        public int ai_face_type;        //保存AI表情类型

        public List<int> mapList = new List<int>();       //保存所有支持的blendshape表情, 索引值为表情模板索引，存储值为本道具的映射值（-1表示不支持该BS）
        public List<ExpExpansion> expExpandList = new List<ExpExpansion>();     //保存每个表情拓展索引值

        public RuntimeConfig Clone()
        {
            // Compact JSON is enough here, because the text exists only to be parsed back into a
            // separate copy.
            return JsonUtility.FromJson<RuntimeConfig>(JsonUtility.ToJson(this, false));
        }
    };


    /// <summary>
    /// Exp expansion.
    /// </summary>
	[Serializable]
    public class ExpExpansion
    {
        public string name;       //拓展名称
        public string cal;        //记录拓展的计算数据
        public ExpType type;    //拓展类型
        public List<int> expIndex;     //拓展表情列表（保存原BS索引）
        public int map = -1;       //映射结果（带超出映射范围保护）
    };

}
