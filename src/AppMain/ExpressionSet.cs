/*
 * Holds three expression lists; removing a created expression also deletes its resDir folder,
 * while removing a default one only drops it from exps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
namespace AppMain
{
    [Serializable]
    public class ExpressionSet
    {
        public int version;

        public List<Expression> exps = new List<Expression>();
        public List<Expression> createsExps = new List<Expression>();
        public List<Expression> recordExps = new List<Expression>();
        public void RemoveDefaultExpItem(int index)
        {
            exps.RemoveAt(index);
        }
        /// <summary>
        /// An out-of-range index throws before anything is deleted.
        /// </summary>
        public void RemoveCreateExpItem(int index)
        {
            if (Directory.Exists(createsExps[index].resDir))
            {
                Directory.Delete(createsExps[index].resDir, true);
            }
            createsExps.RemoveAt(index);
        }


    }
}
