/*
 * Holds serializable name/value pairs for expressions, plus a container list that can start with a
 * given number of blank pairs (empty name, value 0) or start empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AppMain
{
    [Serializable]
    public class ExpressionBs
    {
        public string name = "default";
        public float value;
        public ExpressionBs(string name, float value)
        {
            this.name = name;
            this.value = value;
        }
    }

    [Serializable]
    public class ExpBss
    {
        public List<ExpressionBs> bss = new List<ExpressionBs>();
        public ExpBss(int length)
        {
            for (int i = 0; i < length; i++)
            {
                bss.Add(new ExpressionBs("",0));
            }
        }
        /// <summary>
        /// Leaves bss empty, with no placeholder pairs.
        /// </summary>
        public ExpBss()
        {

        }
    }
}
