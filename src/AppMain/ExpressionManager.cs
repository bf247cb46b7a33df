/*
 * Finds an expression by id or index in the ExpressionData lists and copies its blend values into
 * the first AIHandler face slot. Each entry point first passes SetExpDrive a flag that is true
 * only for the id "None" or index 0.
 */
using AppMain;
using CKY;
using Com.Rayark.Heart_Phone.PSD;
using Emgu.CV.Ocl;
using LitJson;
using Newtonsoft.Json;
using System.Threading;
using System.Timers;
using UnityEngine;
using static CKY.AudioTools;
using static WindowsTools;
using Timer = System.Timers.Timer;

namespace AppMain
{
    /// <summary>
    /// 表情管理
    /// </summary>
    public class ExpressionManager
    {
        /// <summary>
        /// 初始化
        /// </summary>
        public static void init()
        {

        }

        public static void playExpAll(string id)
        {
            AIHandler.GetInstance().SetExpDrive(id == "None");

            // The lists are searched in the order exps, createsExps, recordExps, and the first id
            // match wins; with no match, exp stays null and PlayExp ignores it.
            var exp = ExpressionData.data.exps.Find(f => f.id == id);
            if (exp == null)
            {
                exp = ExpressionData.data.createsExps.Find(f => f.id == id);
            }
            if (exp == null)
            {
                exp = ExpressionData.data.recordExps.Find(f => f.id == id);
            }
            PlayExp(exp);
        }

        public static void playExp(int index)
        {
            AIHandler.GetInstance().SetExpDrive(index == 0);
            PlayExp(ExpressionData.data.exps[index]);
        }

        public static void playExp(string id)
        {
            AIHandler.GetInstance().SetExpDrive(id == "None");
            var exp = ExpressionData.data.exps.Find(f => f.id == id);
            PlayExp(exp);
        }

        public static void playCreateExp(int index)
        {
            AIHandler.GetInstance().SetExpDrive(index == 0);
            PlayExp(ExpressionData.data.createsExps[index]);
        }
        public static void playCreateExp(string id)
        {
            AIHandler.GetInstance().SetExpDrive(id == "None");
            var exp = ExpressionData.data.createsExps.Find(f => f.id == id);
            PlayExp(exp);
        }

        public static void PlayExp(Expression exp)
        {
            // Only built-in (isInner) expressions that are not of Record type are applied. The
            // values in expbs[0].bss are copied by position, so three values overwrite
            // expressions[0] to [2] and leave the rest as they were.
            if (exp != null && exp.isInner)
            {
                //还原
                if (exp.type != ExpressionType.Record.ToString())
                {
                    for (int i = 0; i < exp.expbs[0].bss.Count; i++)
                    {
                        AIHandler.cur_info[0].expressions[i] = exp.expbs[0].bss[i].value;
                    }
                }
            }
        }
    }
}
