/*
 * Static wrappers for the login web service. Each builds form parameters, calls HttpHelper and
 * returns the raw response text, or null when no response object comes back. The verification-code
 * pair (GetVerCode, LoginWithVerCode) and the QR pair (GetQRCode, then ScanQRCode and AcceptQRCode
 * with the token and signature from earlier steps) form two independent login paths.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Login
{
    public class LoginAPI
    {
        const string IdUrl = "https://id.app.portal.example";
        const string StagingUrl = "https://id-app.staging.portal.example";
        const string ScanUrl = "https://scan.portal.example";
        const bool released = false;
        /// <summary>
        /// Every request built from Url goes to the StagingUrl host.
        /// </summary>
        public static string Url => StagingUrl;

        public static string GetVerCode(string account)
        {
            string url = Url + "/rest/app/login/sms/send";

            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("mobile", account);
            // The service expects both the mobile number and a fixed type value of "6".
            parameters.Add("type", "6");

            var res = HttpHelper.CreatePostHttpResponse(url, parameters, "https://www.portal.example/", null);
            if (res == null)
            {
                return null;
            }
            return HttpHelper.GetResponseString(res);
        }

        public static string LoginWithVerCode(string account, string verCode)
        {
            string url = Url + "/rest/app/login/mobileCode";

            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("code", verCode);
            parameters.Add("mobile", account);

            IDictionary<string, string> headers = new Dictionary<string, string>();
            // Only the code-login request sends the deviceType header.
            headers.Add("deviceType", "1");

            var res = HttpHelper.CreatePostHttpResponse(url, parameters, "https://www.portal.example/", headers);
            if (res == null)
            {
                return null;
            }
            return HttpHelper.GetResponseString(res);
        }

        public static string GetQRCode()
        {
            string url = "https://scan.portal.example/rest/pc-direct/qr/start";

            IDictionary<string, string> parameters = new Dictionary<string, string>();

            // The request has no parameters; the JSON response carries the QR image and the token
            // and signature used by the later calls.
            var res = HttpHelper.CreatePostHttpResponse(url, parameters, "https://www.portal.example/", null);
            if (res == null)
            {
                return null;
            }
            return HttpHelper.GetResponseString(res);
        }

        public static async Task<string> ScanQRCode(string qrLoginToken, string qrLoginSignature)
        {
            string url = "https://scan.portal.example/rest/pc-direct/qr/scanResult";

            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("qrLoginToken", qrLoginToken);
            parameters.Add("qrLoginSignature", qrLoginSignature);

            // Awaited instead of blocking, so the caller can wait for the scan without freezing
            // the frame.
            return await HttpHelper.GetAsyncResponse(url, parameters, "https://www.portal.example/", null);
        }

        public static async Task<string> AcceptQRCode(string qrLoginToken, string qrLoginSignature)
        {
            string url = "https://scan.portal.example/rest/pc-direct/qr/acceptResult";

            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("qrLoginToken", qrLoginToken);
            parameters.Add("qrLoginSignature", qrLoginSignature);

            return await HttpHelper.GetAsyncResponse(url, parameters, "https://www.portal.example/", null);
        }

        public static void OpenProtocol()
        {
            // Hands the agreement page address to the operating system shell, which opens it in
            // the default browser.
            Process.Start("https://www.portal.example/info/#page=agreement");
        }
    }
}
