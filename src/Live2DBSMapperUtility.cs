/*
 * Fills a RuntimeConfig's expression mappings by matching the names in its bsInfo rows. A keyword
 * pass reads Animoji.txt and AniMojiRegex.txt and builds one keyword list per Animoji line,
 * widened by synonym groups. It writes each matched row index into mapList at that Animoji's line
 * index. A second pass adds the fourteen combination expressions when the list is empty, then
 * points each one at the row whose name equals a known Live2D parameter. Both entry points run the
 * keyword pass first, and in both passes a later matching row overwrites an earlier one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using AppMain;
using UnityEngine;

public class Live2DBSMapperUtility
{
    #region aniMoji
    /// <summary>
    /// 自动匹配AniMoji 注意 这里是根据策划统一使用ARKit命名方式的情况
    /// </summary>
    /// <param name="role"></param>
    public static void AutoMapperAnimoji(Live2DRole role)
    {
        AutoMapperWithKeyWords(role.runtimeConfigInfo);
        AutoMapperWithLive2DPlugin(role.runtimeConfigInfo, role.json);
    }

    public static void AutoMapperAnimoji(RuntimeConfig config, string modelPath)
    {
        AutoMapperWithKeyWords(config);
        AutoMapperWithLive2DPlugin(config, modelPath);
    }
    internal static void AutoMapperWithKeyWords(RuntimeConfig config)
    {
        // Each line of Animoji.txt is one Animoji entry, and its position j is the index later
        // written into mapList, so the file's line order defines the mapping slots.
        string[] animojis = TxtUtility.ReadTxtLine(FilePath.AssetsPath + "Others/Animoji.txt");
        List<string>[] keyHelper = new List<string>[animojis.Length];

        var keysRegex = GetMatchingKeyWords();

        for (int j = 0; j < animojis.Length; ++j)
        {
            var line = animojis[j];
            var colomns = line.Split(' ');
            // Lines with fewer than three space-separated columns still get an empty list, which
            // keeps keyHelper aligned with the file lines. Only the second column is used as the
            // name.
            if (colomns.Length < 3)
            {
                keyHelper[j] = new List<string>();
                continue;
            }

            // Splits before every capital letter except the first, so "EyeBlinkLeft" becomes
            // "Eye", "Blink" and "Left".
            string pattern = @"(?<!^)(?=[A-Z])";
            var words = Regex.Split(colomns[1], pattern);

            keyHelper[j] = new List<string> { colomns[1] }; //Animoji英文关键字
            keyHelper[j].AddRange(words);                   //Animoji关键字，按大写区分，如Eye Blink是EyeBlink
            keyHelper[j] = GetMatchingList(keyHelper[j], keysRegex);
        }

        // Every bsInfo row is tried, and if two rows match the same Animoji the later row wins.
        // mapList must already hold an entry at every index that can be returned, or the
        // assignment throws.
        for (int i = 0; i < config.bsInfo.Count; i++)
        {
            BsQudongElement row = config.bsInfo[i];
            var matchIndex = GetStringMatching(keyHelper, row.bs_name);
            if (matchIndex != -1)
            {
                config.mapList[matchIndex] = i;
            }
        }
    }

    /// <summary>
    /// Returns the index of the best Animoji keyword list for a name, or -1. Digits are removed
    /// first, and a list containing the whole key wins at once. Otherwise, and only for names with
    /// underscores, each list is scored by the share of underscore parts it contains. The top share
    /// wins if it is at least 0.5. For "mouth_smile_x", a list holding "mouth" and "smile" scores
    /// 2/3 and is chosen, while one holding only "mouth" scores 1/3 and gives -1. All comparisons
    /// are exact and case-sensitive.
    /// </summary>
    private static int GetStringMatching(List<string>[] matchList, string str)
    {
        int valueIndex = -1;
        float percent = -1;

        if (!string.IsNullOrEmpty(str))
        {
            int times = 0;
            // For example, "EyeBlink2" becomes "EyeBlink".
            var key = Regex.Replace(str, @"[0-9]", @"", RegexOptions.IgnoreCase);

            for (int i = 0; i < matchList.Length; i++)
            {
                //全匹配 直接返回加权
                if (matchList[i].Contains(key))
                {
                    return i;
                }
            }
            if(key.Contains('_'))
            {
                var keyParts = key.Split('_');
                for (int i = 0; i < matchList.Length; i++)
                {
                    times = 0;
                    foreach (string s in keyParts)
                    {
                        //模糊匹配
                        if (matchList[i].Contains(s)){
                            times++;
                            // percent only moves on a strict greater-than, so when two lists tie,
                            // the earlier list keeps valueIndex.
                            if ((float)times / keyParts.Length > percent)
                            {
                                percent = (float)times / keyParts.Length;
                                valueIndex = i;
                            }
                        }
                    }
                }
                
            }

        }

        // Null, empty or underscore-free names with no exact match also end here, because percent
        // is still -1.
        if (percent < 0.5)
            return -1;

        return valueIndex;
    }

    private static List<string>[] GetMatchingKeyWords()
    {
        string[] keyWordsArray = TxtUtility.ReadTxtLine(FilePath.AssetsPath + "Others/AniMojiRegex.txt");
        List<string>[] keysRegex = new List<string>[keyWordsArray.Length];

        for (int i = 0; i < keyWordsArray.Length; ++i)
        {
            // Each line of AniMojiRegex.txt becomes one group of space-separated synonyms. An
            // empty line yields a group holding one empty string.
            var text = keyWordsArray[i];


            var keyWordArray = text.Split(' ');

            if (keyWordArray.Length == 0)
            {
                continue;
            }
            keysRegex[i] = keyWordArray.ToList();
        }

        return keysRegex;
    }

    //匹配关键字
    private static List<string> GetMatchingList(List<string> list, List<string>[] keyWords)
    {
        // Each word pulls in the other members of every synonym group that contains it exactly, in
        // lower case. Members that contain the word as a substring are left out. With the word
        // "Blink" and a group "Blink EyeBlink Wink", only "wink" is added.
        List<string> newList = new List<string>();
        foreach(var str in list)
        {
            for (int i = 0; i < keyWords.Length; ++i)
            {
                if (keyWords[i].Contains(str))
                {
                    //将ARKit命名的表情同义词添加到列表里方便匹配
                    newList.AddRange(keyWords[i].Where(key => !key.Contains(str)).Select(key => key.ToLower()));
                }
            }
        }
        // New words are collected separately and appended after the loop, because adding to list
        // while the foreach enumerates it would throw. The input list is changed in place and also
        // returned.
        if (newList.Count > 0)
        {
            list.AddRange(newList);
        }

        return list;
    }

    private static void AutoMapperWithLive2DPlugin(RuntimeConfig config, string modelPath)
    {
        // CombiExpression fills indices 0 to 13, and the fixed indices below rely on that. A
        // non-empty list with fewer than 14 entries makes them throw.
        if (config.expExpandList.Count == 0)
        {
            CombiExpression(config);
        }

        for (int i = 0; i < config.bsInfo.Count; i++)
        {
            BsQudongElement row = config.bsInfo[i];

            // Each branch accepts both the CamelCase and the upper-case underscore spelling of the
            // same parameter. The slot numbers follow CombiExpression's order, which is why mouth
            // open goes to 13 while mouth form goes to 6.
            if (row.bs_name == "ParamEyeROpen" || row.bs_name == "PARAM_EYE_R_OPEN")
            {
                config.expExpandList[0].map = i;
            }
            else if (row.bs_name == "ParamEyeLOpen" || row.bs_name == "PARAM_EYE_L_OPEN")
            {
                config.expExpandList[1].map = i;
            }
            else if (row.bs_name == "ParamBrowRY" || row.bs_name == "PARAM_BROW_R_Y")
            {
                config.expExpandList[2].map = i;
            }
            else if (row.bs_name == "ParamBrowLY" || row.bs_name == "PARAM_BROW_L_Y")
            {
                config.expExpandList[3].map = i;
            }
            else if (row.bs_name == "ParamEyeBallX" || row.bs_name == "PARAM_EYE_BALL_X")
            {
                config.expExpandList[4].map = i;
            }
            else if (row.bs_name == "ParamEyeBallY" || row.bs_name == "PARAM_EYE_BALL_Y")
            {
                config.expExpandList[5].map = i;
            }
            else if (row.bs_name == "ParamMouthOpenY" || row.bs_name == "PARAM_MOUTH_OPEN_Y")
            {
                config.expExpandList[13].map = i;
            }
            else if (row.bs_name == "ParamMouthForm" || row.bs_name == "PARAM_MOUTH_FORM")
            {
                config.expExpandList[6].map = i;
            }
            else if (row.bs_name == "ParamAngleX" || row.bs_name == "PARAM_ANGLE_X")
            {
                config.expExpandList[7].map = i;
            }
            else if (row.bs_name == "ParamAngleY" || row.bs_name == "PARAM_ANGLE_Y")
            {
                config.expExpandList[8].map = i;
            }
            else if (row.bs_name == "ParamAngleZ" || row.bs_name == "PARAM_ANGLE_Z")
            {
                config.expExpandList[9].map = i;
            }
            else if (row.bs_name == "ParamBodyAngleX" || row.bs_name == "PARAM_BODY_ANGLE_X")
            {
                config.expExpandList[10].map = i;
            }
            else if (row.bs_name == "ParamBodyAngleY" || row.bs_name == "PARAM_BODY_ANGLE_Y")
            {
                config.expExpandList[11].map = i;
            }
            else if (row.bs_name == "ParamBodyAngleZ" || row.bs_name == "PARAM_BODY_ANGLE_Z")
            {
                config.expExpandList[12].map = i;
            }
        }
    }

    public static void CombiExpression(RuntimeConfig config)
    {
        // Appends fourteen entries. Names count on from the current list size, so on an empty list
        // they run from 组合表情1 to 组合表情14. In every entry the placeholders in cal match the length
        // of expIndex. For "1.0 - {0}", an input of 0.2 gives 0.8.
        config.expExpandList.Add(new ExpExpansion
        {
            name = "组合表情" + (config.expExpandList.Count + 1),
            cal = "1.0 - {0}",
            type = ExpType.Normal,
            expIndex = new List<int>() { 8 },
        });
        config.expExpandList.Add(new ExpExpansion
        {
            name = "组合表情" + (config.expExpandList.Count + 1),
            cal = "1.0 - {0}",
            type = ExpType.Normal,
            expIndex = new List<int>() { 9 },
        });
        config.expExpandList.Add(new ExpExpansion
        {
            name = "组合表情" + (config.expExpandList.Count + 1),
            cal = "1.0 - (-{0} + {1} + {2})",
            type = ExpType.Normal,
            expIndex = new List<int>() { 1, 2, 4 },
        });
        config.expExpandList.Add(new ExpExpansion
        {
            name = "组合表情" + (config.expExpandList.Count + 1),
            cal = "1.0 - (-{0} + {1} + {2})",
            type = ExpType.Normal,
            expIndex = new List<int>() { 0, 2, 3 },
        });
        config.expExpandList.Add(new ExpExpansion
        {
            name = "组合表情" + (config.expExpandList.Count + 1),
            cal = "{0} - {1}",
            type = ExpType.Normal,
            expIndex = new List<int>() { 14, 12 },
        });
        config.expExpandList.Add(new ExpExpansion
        {
            name = "组合表情" + (config.expExpandList.Count + 1),
            cal = "{0} - {1}",
            type = ExpType.Normal,
            expIndex = new List<int>() { 16, 10 },
        });
        config.expExpandList.Add(new ExpExpansion
        {
            name = "组合表情" + (config.expExpandList.Count + 1),
            cal = "({0} + {1}) * 0.8 - ({2} + {3})",
            type = ExpType.Normal,
            expIndex = new List<int>() { 43, 44, 29, 30 },
        });
        // 57.29 is about 180/π, the radians-to-degrees factor. Entries 7 to 9 use it unscaled and
        // are of type Expand, unlike the Normal entries before them.
        config.expExpandList.Add(new ExpExpansion
        {
            name = "组合表情" + (config.expExpandList.Count + 1),
            cal = "57.29 * {0}",
            type = ExpType.Expand,
            expIndex = new List<int>() { 0 },
        });
        config.expExpandList.Add(new ExpExpansion
        {
            name = "组合表情" + (config.expExpandList.Count + 1),
            cal = "57.29 * {0}",
            type = ExpType.Expand,
            expIndex = new List<int>() { 1 },
        });
        config.expExpandList.Add(new ExpExpansion
        {
            name = "组合表情" + (config.expExpandList.Count + 1),
            cal = "57.29 * {0}",
            type = ExpType.Expand,
            expIndex = new List<int>() { 2 },
        });
        // Entries 10 to 12 scale the same conversion by 0.3, so an input of 0.5 gives about 8.59.
        config.expExpandList.Add(new ExpExpansion
        {
            name = "组合表情" + (config.expExpandList.Count + 1),
            cal = "57.29 * {0} * 0.3",
            type = ExpType.Expand,
            expIndex = new List<int>() { 0 },
        });
        config.expExpandList.Add(new ExpExpansion
        {
            name = "组合表情" + (config.expExpandList.Count + 1),
            cal = "57.29 * {0} * 0.3",
            type = ExpType.Expand,
            expIndex = new List<int>() { 1 },
        });
        config.expExpandList.Add(new ExpExpansion
        {
            name = "组合表情" + (config.expExpandList.Count + 1),
            cal = "57.29 * {0} * 0.3",
            type = ExpType.Expand,
            expIndex = new List<int>() { 2 },
        });
        // Index 13, the slot assigned to mouth opening above. An input of 0.4 gives 0.8.
        config.expExpandList.Add(new ExpExpansion
        {
            name = "组合表情" + (config.expExpandList.Count + 1),
            cal = "{0} * 2",
            type = ExpType.Normal,
            expIndex = new List<int>() { 24 },
        });
    }

    #endregion aniMoji
}
