/*
 * Builds client analytics events and posts each one right away as a multipart form over HTTP. The
 * LogEvent_* and LogStat_* methods fill the shared dic or a stat package and pass a report object
 * to LogBase. LogBase stamps the time, attaches the common app and identity package, takes a
 * client increment id from BIData and serializes the event, and SendMessage then wraps the common
 * and log JSON into a form body for SendPostHttpResponse. Two coroutines, HeartBeat and
 * CheckFaceHeartBeat, loop forever and report the milliseconds between beats. Access goes through
 * one lazily created instance.
 */
namespace BI
{
    using CdMsg;
    using LitJson;
    using Login;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;
    using UnityEngine;

    /// <summary>
    /// 客户端埋点日志
    /// </summary>
    public class BILog
    {
        /// <summary>
        /// 是否在看镜头，状态不同时处理的数据也不同，如果镜头关闭时则打开了状态，默认状态为关闭；
        /// 在看镜头状态下，才需要统计心跳长度及上报心跳事件
        /// </summary>
        private bool isCheckFace = false;

        /// <summary>
        /// 最后一次心跳时间
        /// </summary>
        private long lastCheckFaceTicks = 0;

        /// <summary>
        /// 是否第一次心跳执行，第一次心跳执行前需要先配置
        /// </summary>
        private bool isFirstCheckFace = false;

        /// <summary>
        /// 存档路径
        /// </summary>
        private string savePath;

        /// <summary>
        /// 单例
        /// </summary>
        private static BILog instance;

        /// <summary>
        /// 是否已初始化
        /// </summary>
        private bool isInit;

        /// <summary>
        /// 公共参数包
        /// </summary>
        private CommonPackage commonPackage;

        /// <summary>
        /// The common package as JSON, rebuilt by InitJsonData when the package is first built or
        /// the user id changes; SendMessage sends nothing while this is null.
        /// </summary>
        private JsonData commonJsonData;

        /// <summary>
        /// Holds the one-event list for the current report and is replaced on every LogBase call.
        /// </summary>
        private JsonData logJsonData;

        /// <summary>
        /// The event helpers share this one dictionary, and each clears it before adding, since Add
        /// throws on a key already present.
        /// </summary>
        private Dictionary<string, string> dic = new Dictionary<string, string>();

        /// <summary>
        /// Private, so instances come only from Instance().
        /// </summary>
        private BILog()
        {
            isInit = false;
        }

        public static BILog Instance()
        {
            if (instance == null)
            {
                instance = new BILog();
            }
            return instance;
        }

        public static BILog GetInstance()
        {
            return Instance();
        }

        /// <summary>
        /// 初始化，读取存档数据
        /// </summary>
        /// <param name="iSavePath"></param>
        public void Init(string iSavePath)
        {
            // Runs only once; later calls are ignored even with a different path, so the first
            // save path stays.
            if (isInit)
            {
                return;
            }
            isInit = true;
            savePath = iSavePath;
            BIData.Json2Instance(savePath);
        }

        /// <summary>
        /// 当前用户id，未登录时为UnLoginUser
        /// </summary>
        public string UserId
        {
            get
            {
                // Gives "" when there is no user data at all, and "UnLoginUser" when a user record
                // exists with a null or empty id.
                string userId = "";
                if (UserData.data != null && UserData.data.user != null)
                {
                    userId = UserData.data.user.id;
                    if (userId == null || userId.Equals(""))
                    {
                        userId = "UnLoginUser";
                    }
                }
                return userId;
            }
        }

        /// <summary>
        /// 曝光事件
        /// </summary>
        public void LogEvent_Show(string eventId, ShowEvent.Type type, string action, Dictionary<string, string> dic)
        {
            // Wraps the type, action and dic into a show package with its event id and hands it to
            // LogBase, which sends it at once; LogEvent_Task does the same with an operation type.
            ReportEvent_Show showEvent = new ReportEvent_Show();
            EventPackage_Show eventPackage = new EventPackage_Show(type, action, dic);
            showEvent.event_package = eventPackage;
            showEvent.event_id = eventId;
            this.LogBase(showEvent);
        }

        /// <summary>
        /// 操作事件
        /// </summary>
        public void LogEvent_Task(string eventId, TaskEvent.Type type, TaskEvent.OperationType operation, string action, Dictionary<string, string> dic)
        {
            ReportEvent_Task taskEvent = new ReportEvent_Task();
            EventPackage_Task eventPackage = new EventPackage_Task(type, operation, action, dic);
            taskEvent.event_package = eventPackage;
            taskEvent.event_id = eventId;
            this.LogBase(taskEvent);
        }

        /// <summary>
        /// 上报心跳事件，在看镜头状态下，才需要统计心跳长度及上报心跳事件
        /// </summary>
        /// <param name="iDur"></param>
        public void LogEvent_CheckFace_HeartBeatEvent(long iDur)
        {
            dic.Clear();
            // The duration is in milliseconds, written as text, so one minute is "60000".
            dic.Add("duration", ""+ iDur);
            this.LogEvent_Show("2699187", ShowEvent.Type.ELEMENT, "APP_USE_HEART_BEAT", dic);
        }

        /// <summary>
        /// 设置镜头开关状态，镜头关闭时，则打开了状态；镜头打开时，则关闭了状态；第一次打开镜头时，需读取不同状态下的配置
        /// </summary>
        /// <param name="isChecked"></param>
        public void SetCheckFace(bool isChecked)
        {
            // The AIHandler is asked for the menu state on every call until the heartbeat
            // coroutine has started.
            bool lastIsCheckFace = isCheckFace;
            isCheckFace = isChecked;
            if (!isFirstCheckFace)
            {
                ProcessSender.Instance.DoProcessCall(new FunCall
                {
                    Namespace = "",
                    className = "AIHandler",
                    MethodName = "GetCheckFaceFromMenu"
                });
            }

            // The coroutine starts only on the first change from off to on; isFirstCheckFace then
            // stays true, so later toggles only flip isCheckFace, which the running loop checks.
            if (!lastIsCheckFace && isCheckFace && !isFirstCheckFace)
            {
                isFirstCheckFace = true;
                // Runs on AppManager.BI, so the loop lasts only as long as that component runs
                // coroutines.
                AppManager.BI.StartCoroutine(BILog.Instance().CheckFaceHeartBeat());
            }
        }

        /// <summary>
        /// 在看镜头状态下，才需要统计心跳长度及上报心跳事件
        /// </summary>
        /// <returns></returns>
        public IEnumerator CheckFaceHeartBeat()
        {
            while (true)
            {
                // While the state is off, no event is sent and lastCheckFaceTicks keeps its old
                // value, so the first beat after switching back on reports the time since the last
                // sent beat, off time included.
                if (isCheckFace)
                {
                    long iDur = 0;
                    if (lastCheckFaceTicks != 0)
                    {
                        // A tick is 100 ns, so dividing by 10000 gives milliseconds: a 60 s gap of
                        // 600,000,000 ticks is reported as 60000, and the first beat reports 0.
                        iDur = (DateTime.Now.Ticks - lastCheckFaceTicks) / 10000;
                    }

                    LogEvent_CheckFace_HeartBeatEvent(iDur);
                    lastCheckFaceTicks = System.DateTime.Now.Ticks;
                }

                yield return new WaitForSeconds(60f);
            }
        }

        /// <summary>
        /// 登录成功，上报事件
        /// </summary>
        /// <param name="user"></param>
        public void LogEvent_Login_Success(User user)
        {
            // Any login type other than "Privenia" is counted as an Fentaro account, and that
            // becomes type "1" in LogEvent_Login.
            bool isFentaroAccount = user.loginType != "Privenia";
            LogEvent_Login(user.id, user.name, isFentaroAccount, true);
        }

        /// <summary>
        /// 登录失败，上报事件
        /// </summary>
        /// <param name="isFentaroAccount"></param>
        public void LogEvent_Login_Failed(bool isFentaroAccount)
        {
            // A failed login sends an empty user id and name, with status "0".
            LogEvent_Login("", "", isFentaroAccount, false);
        }

        private void LogEvent_Login(string userId, string userName, bool isFentaroAccount, bool isSuccess)
        {
            dic.Clear();
            dic.Add("user_id", userId);
            dic.Add("user_name", userName);
            // type is "1" or "2" depending on the account flag, and status is "1" for success or
            // "0" for failure.
            dic.Add("type", isFentaroAccount ? "1" : "2");
            dic.Add("status", isSuccess ? "1" : "0");
            this.LogEvent_Task("2728706", TaskEvent.Type.USER_OPERATION, TaskEvent.OperationType.CLICK, "LOGIN", dic);
        }

        /// <summary>
        /// 启动后，镜头页默认为关闭状态：脸部面部识别支持模式
        /// </summary>
        /// <param name="isOpen"></param>
        public void LogEvent_LIMB_CHECK_SWITH(bool isOpen)
        {
            dic.Clear();
            dic.Add("status", isOpen ? "1" : "0");
            this.LogEvent_Task("2668021", TaskEvent.Type.USER_OPERATION, TaskEvent.OperationType.CLICK, "LIMB_CHECK_SWITH", dic);
        }

        /// <summary>
        /// 启动后，镜头页默认为关闭状态：钉在桌面按钮
        /// </summary>
        /// <param name="isOpen"></param>
        public void LogEvent_WIDGET_MODE_SWITH(bool isOpen)
        {
            dic.Clear();
            dic.Add("status", isOpen ? "1" : "0");
            this.LogEvent_Task("2668022", TaskEvent.Type.USER_OPERATION, TaskEvent.OperationType.CLICK, "WIDGET_MODE_SWITH", dic);
        }

        /// <summary>
        /// Indexed by role tab number, so from 0 and to 2 send the first and third labels.
        /// </summary>
        private string[] roleTabNames = new string[] { "预设", "自创角色", "Live2D", "VRM" };

        /// <summary>
        /// 启动后，镜头页默认为关闭状态：角色类型切换按钮
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        public void LogEvent_ROLE_TAB_SWITH(int from, int to)
        {
            // An index outside 0 to 3 on either side drops the event without sending anything.
            if (from < 0 || from >= roleTabNames.Length || to < 0 || to >= roleTabNames.Length)
            {
                return;
            }
            dic.Clear();
            dic.Add("from", roleTabNames[from]);
            dic.Add("to", roleTabNames[to]);
            this.LogEvent_Task("2668023", TaskEvent.Type.USER_OPERATION, TaskEvent.OperationType.CLICK, "ROLE_TAB_SWITH", dic);
        }

        /// <summary>
        /// 曝光psd上传流程
        /// </summary>
        public void LogEvent_SHOW_PSD_UPLOAD_BUTTON()
        {
            dic.Clear();
            this.LogEvent_Show("2668024", ShowEvent.Type.ELEMENT, "PSD_UPLOAD_BUTTON", dic);
        }

        /// <summary>
        /// 点击psd上传流程
        /// </summary>
        public void LogEvent_CLICK_PSD_UPLOAD_BUTTON()
        {
            dic.Clear();
            this.LogEvent_Task("2668025", TaskEvent.Type.USER_OPERATION, TaskEvent.OperationType.CLICK, "PSD_UPLOAD_BUTTON", dic);
        }

        /// <summary>
        /// psd上传结果
        /// </summary>
        /// <param name="isSuccess"></param>
        public void LogEvent_PSD_UPLOAD(bool isSuccess)
        {
            dic.Clear();
            dic.Add("status", isSuccess ? "1" : "0");
            this.LogEvent_Task("2718030", TaskEvent.Type.USER_OPERATION, TaskEvent.OperationType.CLICK, "PSD_UPLOAD", dic);
        }

        /// <summary>
        /// 商店场景使用统计信息
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        public void LogEvent_SCENE_USE(int id, string name)
        {
            dic.Clear();
            // The numeric id is sent as text, so 12 becomes "12".
            dic.Add("scene_id", "" + id);
            dic.Add("scene_name", name);
            this.LogEvent_Task("2670268", TaskEvent.Type.USER_OPERATION, TaskEvent.OperationType.CLICK, "SCENE_USE", dic);
        }

        /// <summary>
        /// 曝光上传场景按钮
        /// </summary>
        public void LogEvent_SHOW_SCENE_UPLOAD_BUTTON()
        {
            dic.Clear();
            this.LogEvent_Show("2670269", ShowEvent.Type.ELEMENT, "SCENE_UPLOAD_BUTTON", dic);
        }

        /// <summary>
        /// 点击上传场景按钮
        /// </summary>
        public void LogEvent_CLICK_SCENE_UPLOAD_BUTTON()
        {
            dic.Clear();
            this.LogEvent_Task("2670270", TaskEvent.Type.USER_OPERATION, TaskEvent.OperationType.CLICK, "SCENE_UPLOAD_BUTTON", dic);
        }

        /// <summary>
        /// 场景开始上传
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="isSuccess"></param>
        public void LogEvent_SCENE_UPLOAD(int id, string name, bool isSuccess)
        {
            dic.Clear();
            dic.Add("scene_id", "" + id);
            dic.Add("scene_name", name);
            dic.Add("status", isSuccess ? "1" : "0");
            this.LogEvent_Task("2670271", TaskEvent.Type.USER_OPERATION, TaskEvent.OperationType.CLICK, "SCENE_UPLOAD", dic);
        }

        /// <summary>
        /// 动作事件
        /// </summary>
        /// <param name="actionId"></param>
        /// <param name="actionName"></param>
        public void LogEvent_ACTION_USE_SHORTCUT(string actionId, string actionName)
        {
            dic.Clear();
            dic.Add("action_id", actionId);
            dic.Add("action_name", actionName);
            this.LogEvent_Task("2670272", TaskEvent.Type.USER_OPERATION, TaskEvent.OperationType.CLICK, "ACTION_USE_SHORTCUT", dic);
        }

        /// <summary>
        /// 表情事件
        /// </summary>
        /// <param name="emojiId"></param>
        /// <param name="emojiName"></param>
        public void LogEvent_EMOJI_USE_SHORTCUT(string emojiId, string emojiName)
        {
            dic.Clear();
            dic.Add("emoji_id", emojiId);
            dic.Add("emoji_name", emojiName);
            this.LogEvent_Task("2670273", TaskEvent.Type.USER_OPERATION, TaskEvent.OperationType.CLICK, "EMOJI_USE_SHORTCUT", dic);
        }

        #region 保活统计

        /// <summary>
        /// 上一次的HeartBeat序号
        /// </summary>
        private int heartBeatSeq = 0;

        /// <summary>
        /// 最后一次HeartBeat的ticks值
        /// </summary>
        private long lastTicks = 0;

        /// <summary>
        ///  启动事件
        /// </summary>
        public void LogStat_Launch(LaunchEvent.Source source, LaunchEvent.Mode mode)
        {
            // Launch and quit stats go through LogBase just like events, using a stat package in
            // place of an event package.
            ReportStat_LaunchEvent launchEvent = new ReportStat_LaunchEvent();
            StatPackage_LaunchEvent statPackage = new StatPackage_LaunchEvent(source, mode);
            launchEvent.stat_package = statPackage;
            this.LogBase(launchEvent);
        }

        /// <summary>
        /// 退出事件
        /// </summary>
        /// <param name="times"></param>
        public void LogStat_Quit(long times)
        {
            ReportStat_QuitEvent quitEvent = new ReportStat_QuitEvent();
            StatPackage_QuitEvent statPackage = new StatPackage_QuitEvent(times);
            quitEvent.stat_package = statPackage;
            this.LogBase(quitEvent);
        }

        /// <summary>保活统计事件</summary>
        public void LogStat_HeartBeatEvent(int iFre, int iSeq, int iDur)
        {
            ReportStat_HeartBeatEvent heartBeatEvent = new ReportStat_HeartBeatEvent();
            StatPackage_HeartBeatEvent statPackage = new StatPackage_HeartBeatEvent(iFre, iSeq, iDur);
            heartBeatEvent.stat_package = statPackage;
            this.LogBase(heartBeatEvent);
        }

        /// <summary>
        /// Sends a stat every 120 s forever. The frequency is fixed at 120000 ms to match the wait,
        /// the sequence starts at 0 and rises by one per beat, and the duration is the milliseconds
        /// since the previous beat, or 0 on the first.
        /// </summary>
        public IEnumerator HeartBeat()
        {
            while (true)
            {
                long iDur = 0;
                if (lastTicks != 0)
                {
                    // Uses the same tick-to-millisecond conversion as the face heartbeat, so about
                    // 120000 is expected; the cast to int holds gaps of up to about 24.8 days.
                    iDur = (DateTime.Now.Ticks - lastTicks) / 10000;
                }
                LogStat_HeartBeatEvent(120000, heartBeatSeq, (int)iDur);
                ++heartBeatSeq;

                lastTicks = System.DateTime.Now.Ticks;
                yield return new WaitForSeconds(120f);
            }
        }
        #endregion

        /// <summary>
        /// 填充公共字段并上报
        /// </summary>
        /// <param name="reportItem"></param>
        private void LogBase(ReportEventBase reportItem)
        {
            // The Unix epoch is converted to local time, so subtracting it from the local clock
            // gives milliseconds since the epoch; one second past the epoch gives 1000.
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            long timeStamp = (long)(DateTime.Now - startTime).TotalMilliseconds;
            reportItem.client_timestamp = timeStamp;
            reportItem.time_zone = "GMT+08:00";
            reportItem.common_package = commonPackage;
            // With no BIData loaded yet, Init loads it from FilePath.DataPath, but Init does
            // nothing if it has already run.
            if (BIData.data == null)
            {
                Init(FilePath.DataPath);
            }
            InitJsonData();
            if (BIData.data != null)
            {
                // The stored id is read before BIData.AutoIncrease runs, so this report carries
                // the value held before that call.
                reportItem.client_increment_id = BIData.data.biClientIncreaseId;
            }
            BIData.AutoIncrease(savePath);
            // The report is serialized and parsed back to get a JsonData, then becomes the only
            // entry of the event array, giving {"event":[...]}.
            JsonData reportJson = JsonMapper.ToObject(JsonMapper.ToJson(reportItem));
            JsonData eventList = new JsonData();
            eventList.Add(reportJson);
            logJsonData = new JsonData();
            logJsonData["event"] = eventList;
            SendMessage();
        }

        /// <summary>
        /// 初始化公共参数
        /// </summary>
        private void InitJsonData()
        {
            // The first call builds the app and identity packages and caches both the object and
            // its JSON.
            if (commonPackage == null)
            {
                AppPackage appPackage = new AppPackage();
                appPackage.product_name = "FENTARO_APP.LIVE.PC";
                appPackage.platform = Platform.WINDOWS_PC;
                appPackage.language = "zh-CN";
                appPackage.channel = "FentaRo";
                appPackage.version_code = 1;
                appPackage.version_name = AppManager.AppVersion.CurrentAppVersion.AppVersionStr;
                appPackage.package_name = Application.identifier;
                IdentityPackage identityPackage = new IdentityPackage();
                identityPackage.device_id = SystemInfo.deviceUniqueIdentifier;
                identityPackage.user_id = UserId;
                commonPackage = new CommonPackage { app_package = appPackage, identity_package = identityPackage };
                commonJsonData = JsonMapper.ToObject(JsonMapper.ToJson(commonPackage));
                return;
            }
            // The package is cached with whatever user id existed when it was built; it is patched
            // when a different id later appears, e.g. the login id after "UnLoginUser".
            if (commonPackage.identity_package.user_id != UserId && !string.IsNullOrEmpty(UserId))
            {
                // An empty UserId never overwrites a stored id.
                commonPackage.identity_package.user_id = UserId;
                commonJsonData = JsonMapper.ToObject(JsonMapper.ToJson(commonPackage));
            }
        }

        /// <summary>
        /// 组装表单并发送日志
        /// </summary>
        public void SendMessage()
        {
            if (commonJsonData == null)
            {
                return;
            }
            // The boundary ends in the current ticks in hex, so it differs per request. The header
            // declares "----" plus this value and each part opens with "--" plus the declared one,
            // which is why the body shows six dashes.
            string boundary = "----WebKitFormBoundarytDuint" + DateTime.Now.Ticks.ToString("x");
            // The body has two parts, common and logs. The placeholder key paramsReplaceXXX in the
            // logs JSON is renamed to params in the text, and the body ends with the closing
            // delimiter followed by "--".
            string data = "------" + boundary + "\r\nContent-Disposition: form-data; name=\"common\"\r\n\r\n" + commonJsonData.ToJson()
                + "\r\n------" + boundary + "\r\nContent-Disposition: form-data; name=\"logs\"\r\n\r\n" + logJsonData.ToJson().Replace("paramsReplaceXXX", "params")
                + "\r\n------" + boundary + "--\r\n";
            Debug.Log("SendMessage data:" + data);
            SendPostHttpResponse("https://log.example/rest/wd/common/log/collect/misc2", boundary, data);
        }

        /// <summary>
        /// 发送POST请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="boundary"></param>
        /// <param name="jsonData"></param>
        public void SendPostHttpResponse(string url, string boundary, string jsonData)
        {
            try
            {
                // Nothing is sent when GameUtils reports no network, and the event is dropped
                // rather than kept for later.
                if (!GameUtils.NetReachable())
                {
                    return;
                }
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                if (request != null)
                {
                    request.Method = "POST";
                    request.ContentType = "multipart/form-data; boundary=----" + boundary;
                    request.Referer = "https://component.example/docs/weblogger-demo/";
                    // The body is written synchronously as UTF-8; only the response is awaited
                    // asynchronously, and its text is just logged.
                    Stream requestStream = request.GetRequestStream();
                    byte[] bytes = Encoding.UTF8.GetBytes(jsonData);
                    requestStream.Write(bytes, 0, bytes.Length);
                    requestStream.Close();
                    request.BeginGetResponse(responseResult =>
                    {
                        try
                        {
                            // The request passed as state is used to end the call, and failures
                            // here are logged inside the callback, because the outer catch has
                            // already returned by then.
                            using (HttpWebResponse response = ((WebRequest)responseResult.AsyncState).EndGetResponse(responseResult) as HttpWebResponse)
                            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                            {
                                Debug.Log("SendMessage response:" + reader.ReadToEnd());
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e.ToString());
                        }
                    }, request);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("BI SendMessage Error:" + ex.ToString());
            }
        }
    }
}
