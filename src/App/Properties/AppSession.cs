using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using RenmeLin.response;

namespace App.Properties
{
    /// <summary>
    /// The session with the account server. Run signs in with VpnMonitor's username and password
    /// digest and keeps the server's answer; every other member reads that answer.
    /// </summary>
    class AppSession
    {
        /// <summary>
        /// Created on the first call to Instance and kept for the life of the process.
        /// </summary>
        private static AppSession instance = null;

        /// <summary>
        /// Null until a sign-in succeeds. The getters below read it unchecked, so they hold only
        /// once isInitialized is true.
        /// </summary>
        private RegisterResponse response = null;
        private string myId = "";
        private string countryCode = "";

        public delegate void AuthenticatedHandler(object sender, EventArgs e);
        public event AuthenticatedHandler Authenticated;

        public delegate void CountriesChangedHandler(object sender, EventArgs e);
        public event CountriesChangedHandler CountriesChanged;

        public static AppSession Instance()
        {
            if (instance == null)
            {
                instance = new AppSession();
            }
            return instance;
        }

        public void Run()
        {
            string username = VpnMonitor.Instance().GetUsername();
            RegisterResponse answer;
            try
            {
                NameValueCollection form = new NameValueCollection();
                form["username"] = username;
                form["password"] = VpnMonitor.Instance().GetPasswordDigest();
                using (WebClient client = new WebClient())
                {
                    byte[] reply = client.UploadValues(
                        System.Configuration.ConfigurationManager.AppSettings["accountServer"], form);
                    answer = AbstractResponse.Parse<RegisterResponse>(Encoding.UTF8.GetString(reply));
                }
            }
            catch (WebException ex)
            {
                Logger.Log("Sign-in failed: " + ex.Message);
                return;
            }

            // A refused sign-in also keeps the previous account, which the sign-in tests check
            // through GetMyID.
            if (answer.getStatus() != AbstractResponse.STATUS_SUCCESS)
            {
                Logger.Log("Sign-in refused for " + username + ": " + answer.getMessage());
                return;
            }
            // Both fields are set before the events fire, so handlers already see the new account.
            response = answer;
            myId = username;
            if (Authenticated != null)
                Authenticated(null, EventArgs.Empty);
            if (CountriesChanged != null)
                CountriesChanged(null, EventArgs.Empty);
        }

        public bool isInitialized()
        {
            return response != null;
        }

        public string[][] Countries()
        {
            return response.getCountryMap();
        }

        public long GetRemainingData()
        {
            // Int64.Parse throws if the server's figure is not a whole number.
            return Int64.Parse(response.getDataAllowed());
        }

        public bool IsDataLimited()
        {
            return !response.isFullVersion();
        }

        public string GetRegistrationMessage()
        {
            return response.getMessage();
        }

        public string GetHost()
        {
            return response.getTargetIp();
        }

        public string GetMyID()
        {
            return myId;
        }

        public string GetEXEName()
        {
            return Path.GetFileName(typeof(AppSession).Assembly.Location);
        }

        public string GetSelectedCountryCode()
        {
            return countryCode;
        }

        public void SetSelectedCountryCode(string code)
        {
            countryCode = code;
        }
    }
}
