/*
 * Represents an application version of up to four dot-separated parts, each 0–99, built either by
 * parsing a string or by decoding a packed integer. Both constructors fill the same read-only
 * parts and derive a packed value of chief*10000 + secondary*100 + patch, plus the same value
 * without the patch part. Equality, hashing and every ordering operator look only at the chief,
 * secondary and patch parts, so a fourth part never affects comparison. String input goes through
 * TryParseStringVersionToInts, which logs the reason through Unity's Debug and reports failure;
 * the constructor then throws ArgumentException.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace ObsaTo
{
    public class AppVersion : IComparable<AppVersion>
    {
        /// <summary>
        /// Shared zero version; every part and both packed values are 0.
        /// </summary>
        private static AppVersion s_Empty = new AppVersion("0.0.0");
        public static AppVersion Empty
        {
            get
            {
                return s_Empty;
            }
        }


        //版本号最大值
        private const int ChiefVersionMaxValue = 99;
        private const int SecondaryVersionMaxValue = 99;
        private const int PatchVersionMaxValue = 99;


        /// <summary>
        /// 主版本号计算的系数,主版本号个数只能有2位
        /// </summary>
        private const int ChiefVersionMod = 10000;
        /// <summary>
        /// 次要版本号计算的系数,次要版本号个数只能有2位
        /// </summary>
        private const int SecondaryVersionMod = 100;
        /// <summary>
        /// 小版本号计算的系数,小版本号个数只能有2位
        /// </summary>
        private const int PatchVersionMd = 100;

        /// <summary>
        /// 应用程序版本,字符串格式,如:XX.XX.XX
        /// </summary>
        public string AppVersionStr
        {
            get;
            private set;
        }

        /// <summary>
        /// 应用程序版本,整形格式
        /// </summary>
        public int AppVersionInt
        {
            get;
            private set;
        }

        /// <summary>
        /// 应用程序版本（除去紧急修复版本的大版本号和第二版本号）
        /// </summary>
        public int AppVersionExceptPatchVersion
        {
            get;
            private set;
        }
        /// <summary>
        /// 主版本,整形格式
        /// </summary>
        public int ChiefVersion
        {
            get;
            private set;
        }

        /// <summary>
        /// 次要版本,整形格式
        /// </summary>
        public int SecondaryVersion
        {
            get;
            private set;
        }


        /// <summary>
        /// 紧急修复版本,整形格式
        /// </summary>
        public int PatchVersion
        {
            get;
            private set;
        }

        /// <summary>
        /// Optional fourth part; only the string constructor sets it, and it stays 0 when the
        /// version is built from an integer.
        /// </summary>
        public int SubPatchVersion
        {
            get;
            private set;
        }

        public AppVersion(string appVersionStr)
        {
            int chief, secondary, patch, subPatch;
            if (!TryParseStringVersionToInts(appVersionStr, out chief, out secondary, out patch, out subPatch))
            {
                throw new ArgumentException("Illegal version string:" + appVersionStr);
            }
            ChiefVersion = chief;
            SecondaryVersion = secondary;
            PatchVersion = patch;
            SubPatchVersion = subPatch;
            // Packs three parts at two decimal digits each: 1.2.3 gives 10000 + 200 + 3 = 10203.
            // The fourth part is not packed.
            AppVersionInt = ChiefVersionMod * ChiefVersion + SecondaryVersionMod * SecondaryVersion + PatchVersion;
            // Same packing with the patch part dropped: 1.2.3 gives 10200.
            AppVersionExceptPatchVersion = ChiefVersionMod * ChiefVersion + SecondaryVersionMod * SecondaryVersion;
            // The text form always has four parts, even when the input string had fewer.
            AppVersionStr = string.Format("{0}.{1}.{2}.{3}", ChiefVersion, SecondaryVersion, PatchVersion, SubPatchVersion);
        }

        /// <summary>
        /// Decodes a packed value and rejects negatives and any value whose chief part would exceed
        /// 99, that is 1000000 or more.
        /// </summary>
        public AppVersion(int appVersionInt)
        {
            if (appVersionInt < 0)
            { //版本号肯定是大于等于0的
                throw new ArgumentException("Illegal version integer.");
            }
            int chief = appVersionInt / ChiefVersionMod;
            if (chief > ChiefVersionMaxValue)
            { //还原之后的版本号中,主版本号肯定小于等于99
                throw new ArgumentException("Illegal version integer.");
            }
            // Example: 10203 gives chief 10203 / 10000 = 1, secondary 203 / 100 = 2, and patch
            // 10203 % 100 = 3.
            int secondary = (appVersionInt % ChiefVersionMod) / SecondaryVersionMod;
            int patch = appVersionInt % PatchVersionMd;
            ChiefVersion = chief;
            SecondaryVersion = secondary;
            PatchVersion = patch;
            AppVersionInt = appVersionInt;
            AppVersionExceptPatchVersion = ChiefVersionMod * ChiefVersion + SecondaryVersionMod * SecondaryVersion;
            // The text form here has three parts, unlike the four produced by the string
            // constructor.
            AppVersionStr = string.Format("{0}.{1}.{2}", ChiefVersion, SecondaryVersion, PatchVersion);
        }

        public override string ToString()
        {
            return AppVersionStr;
        }

        /// <summary>
        /// XOR of the same three parts Equals compares, so versions that are equal always hash
        /// alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (ChiefVersion ^ SecondaryVersion ^ PatchVersion);
        }


        public override bool Equals(object obj)
        {
            AppVersion tmp = obj as AppVersion;
            if (tmp == null)
            {
                return false;
            }
            else
            {
                return (this.ChiefVersion == tmp.ChiefVersion && this.SecondaryVersion == tmp.SecondaryVersion && this.PatchVersion == tmp.PatchVersion);
            }
        }

        /// <summary>
        /// Operands are cast to object so the null checks use reference comparison instead of
        /// calling this operator again.
        /// </summary>
        public static bool operator ==(AppVersion x, AppVersion y)
        {
            if (((object)x == null) && ((object)y == null))
            {
                return true;
            }
            else if (((object)x == null) || ((object)y == null))
            {
                return false;
            }
            return x.Equals(y);
        }

        public static bool operator !=(AppVersion x, AppVersion y)
        {
            return !(x == y);
        }


        /// <summary>
        /// Orders by chief, then secondary, then patch, returning the result for the first part
        /// that differs.
        /// </summary>
        public int CompareTo(AppVersion other)
        {
            if (this.ChiefVersion != other.ChiefVersion)
            {
                return this.ChiefVersion.CompareTo(other.ChiefVersion);
            }
            else
            {
                if (this.SecondaryVersion != other.SecondaryVersion)
                {
                    return this.SecondaryVersion.CompareTo(other.SecondaryVersion);
                }
                else
                {
                    return this.PatchVersion.CompareTo(other.PatchVersion);
                }
            }

        }

        /// <summary>
        /// Unlike == and !=, the ordering operators reject a null operand with
        /// ArgumentNullException.
        /// </summary>
        public static bool operator <(AppVersion x, AppVersion y)
        {
            if (((object)x == null) || ((object)y == null))
            {
                throw new ArgumentNullException("Cannot compare with null.");
            }
            return x.CompareTo(y) < 0;
        }

        public static bool operator >(AppVersion x, AppVersion y)
        {
            if (((object)x == null) || ((object)y == null))
            {
                throw new ArgumentNullException("Cannot compare with null.");
            }
            return x.CompareTo(y) > 0;
        }

        public static bool operator <=(AppVersion x, AppVersion y)
        {
            if (((object)x == null) || ((object)y == null))
            {
                throw new ArgumentNullException("Cannot compare with null.");
            }
            return x.CompareTo(y) <= 0;
        }

        public static bool operator >=(AppVersion x, AppVersion y)
        {
            if (((object)x == null) || ((object)y == null))
            {
                throw new ArgumentNullException("Cannot compare with null.");
            }
            return x.CompareTo(y) >= 0;
        }


        /// <summary>
        /// The out values start at 0 so that absent trailing segments read as 0; any segment that
        /// is not an integer in 0–99 fails the whole parse.
        /// </summary>
        private static bool TryParseStringVersionToInts(
            string appVersionStr, out int chief, out int secondary, out int patch, out int subPatch)
        {
            chief = secondary = patch = subPatch = 0;
            // Splitting an empty string yields one empty segment, which then fails the integer
            // check below.
            string[] segments = appVersionStr.Split(new char[] { '.' });
            if (segments.Length > 4 || segments.Length < 1)
            {//合法的版本号字符串,最多只有4个节
                Debug.LogError("AppVersion Parse String segments.Length is invalid :" + segments.Length);
                return false;
            }
            if (!int.TryParse(segments[0], out chief) || chief < 0 || chief > ChiefVersionMaxValue)
            {//大版本号只能是非负整数，最多两位
                Debug.LogError("AppVersion Parse String chief is not int:" + segments[0]);
                return false;
            }

            // Each early return after a valid segment leaves the later parts at 0.
            if (segments.Length == 1)
            { //版本号只有一节的时候这样处理
                return true;
            }
            if (!int.TryParse(segments[1], out secondary) || secondary < 0 || secondary > SecondaryVersionMaxValue)
            {
                Debug.LogError("AppVersion Parse String secondary is not int:" + segments[1]);
                return false;
            }
            if (segments.Length == 2)
            { //版本号只有两节的时候这样处理
                return true;
            }

            if (!int.TryParse(segments[2], out patch) || patch < 0 || patch > PatchVersionMaxValue)
            { //段位只能是非负整数，最多两位
                Debug.LogError("AppVersion Parse String patch is not int:" + segments[2]);
                return false;
            }

            if (segments.Length == 3)
            { //版本号只有三节的时候这样处理
                return true;
            }
            // The fourth segment uses the same 0–99 range as the others.
            if (!int.TryParse(segments[3], out subPatch) || subPatch < 0 || subPatch > 99)
            {
                Debug.LogError("AppVersion Parse String patch is not int:" + segments[3]);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 将x.x.x字符串格式解析为队列，
        /// x[0].x[1].x[2] >> que.top, que, que, que.tail
        /// 同时计算其Code码
        /// </summary>
        private bool ParseVersionString(string version, out Queue<int> queVersion, out int code, int perCodeLength = 2)
        {
            //去除前后空格
            version = version.Trim();
            // The input is trimmed, then must be digits separated by single dots with at least two
            // segments; "1.2.3" fills the queue with 1, 2, 3 and sets code to 10203.
            queVersion = new Queue<int>();
            code = 0;
            // 版本格式匹配
            if (System.Text.RegularExpressions.Regex.IsMatch(version, @"^([0-9]+\.)+[0-9]+$"))
            {
                string[] temp = version.Split('.');
                foreach (string s in temp)
                {
                    // A segment longer than perCodeLength ends the loop while keeping the values
                    // read so far, and the method still returns true: "1.200" gives queue [1] and
                    // code 1.
                    if (s.Length > perCodeLength)
                    {
                        break;
                    }
                    int num = int.Parse(s);
                    queVersion.Enqueue(num);
                    // Each new segment shifts the earlier ones two decimal places left.
                    code = num + code * 100;
                }
                return true;
            }
            return false;
        }
    }
}
