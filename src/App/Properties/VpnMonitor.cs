/*
 * Keeps one shared monitor that turns connection events from BridgeClient and session events from
 * AppSession into a status text, a remaining-data label and a traffic graph on ClientUi.Current.
 * Instance() builds the object on its first call and wires every handler then, so no handler runs
 * before Instance() has been called once. Each handler sets or clears boolean flags and then calls
 * UpdateStatus, which rebuilds the status text from those flags. Traffic reports are parsed into a
 * running total that is compared with the session's remaining data. The class also holds
 * credentials, endpoint and profile name, and can start the session's Run loop on a background
 * thread.
 */
using System;
using System.Threading;
using System.Security.Cryptography;
using System.Text;

namespace App.Properties
{
    class VpnMonitor
    {
        /// <summary>
        /// UpdateStatus reads these flags, and HandleDisconnected sets every one it reads back to
        /// false.
        /// </summary>
        private bool authenticated = false;
        private bool unlimitedReady = false;
        private bool limitedReady = false;
        private bool pending = false;
        private bool exited = false;
        private bool paused = false;
        private bool resumed = false;
        private bool stopped = false;
        /// <summary>
        /// Combined counter total from the previous traffic report; the graph shows the difference
        /// between each new total and this value.
        /// </summary>
        private long lastTraffic = 0;

        private string username = "";      //用户名

        private string password = "";      //密码

        private string endpoint = 
            StringTable.Get(25646);

        private string profileName = 
            StringTable.Get(13578);



        public VpnMonitor()
        {
         
        }
        /// <summary>
        /// Assigned by Instance() on its first call and reused on every later call.
        /// </summary>
        private static VpnMonitor instance = null;


        private static string statusAuthenticated =
            StringTable.Get(25657);

        private static string statusUnlimited =
            StringTable.Get(25686);

        private static string statusLimited =
            StringTable.Get(25725);

        private static string statusExited =
            StringTable.Get(25766);

        private static string statusDisconnected =
            StringTable.Get(17871);

        private static string statusPaused =
            StringTable.Get(25785);

        private static string statusResumed =
            StringTable.Get(25806);

        private static string statusStopped =
            StringTable.Get(25835);



        /// <summary>
        /// Called once, from Instance() right after construction. The last subscription calls
        /// Instance() again, which returns the instance already assigned, so it does not trigger a
        /// second round of subscriptions.
        /// </summary>
        private void SubscribeEvents()
        {
            BridgeClient.GetInstance().Exit +=
                HandleExit;

            BridgeClient.GetInstance().Disconnected +=
                HandleDisconnected;

            BridgeClient.GetInstance().Pause +=
                HandlePause;

            BridgeClient.GetInstance().Resume +=
                HandleResume;

            BridgeClient.GetInstance().Stop +=
                HandleStop;

            BridgeClient.GetInstance().DataReceived +=
                HandleDataReceived;

            AppSession.Instance().Authenticated +=
                HandleAuthenticated;

            AppSession.Instance().CountriesChanged +=
                HandleCountriesChanged;

            Instance().StatusChanged += HandleStatusChanged;

        }


        public static VpnMonitor Instance()
        {
            if (instance == null)
            {
                instance = new VpnMonitor();
                instance.SubscribeEvents();
            }
            return instance;
        }
        public delegate void VpnStatusHandler(object sender, EventArgs e);
        public event VpnStatusHandler StatusChanged;

        /// <summary>
        /// Raised with a null sender, and does nothing when there are no subscribers.
        /// </summary>
        private void OnStatusChanged(EventArgs e)
        {
            if (StatusChanged != null)
                StatusChanged(null, e);
        }


               

        private void HandleStatusChanged(object sender, 
            EventArgs e)
        {
            
        }

        /// <summary>
        /// Expects the last bridge message to hold two comma-separated integers after its first
        /// colon. If there is no colon, IndexOf gives -1 and the whole string is parsed. A parse
        /// failure or a missing second value throws, and the catch logs it without updating the UI.
        /// </summary>
        private void HandleDataReceived(object sender, 
            EventArgs e)
        {
            try
            {

                string message = BridgeClient.GetInstance().GetLastMessage();
                message = message.Substring(message.IndexOf(':') + 1);

                string[] parts = message.Split(new[] { ',' });
                long first = Int64.Parse(parts[0]);
                long second = Int64.Parse(parts[1]);
                long traffic = first + second;
                // The jump is measured in thousands. For example, lastTraffic 1000000 and a new
                // total of 3500000 give 2500, which is over 1900, so the report is only logged:
                // the baseline moves up, and the label and graph are skipped.
                if (((traffic - lastTraffic) / 1000) > 1900)
                {
                    Console.WriteLine(StringTable.Get(25279));    
                    lastTraffic = traffic;
                    return;
                }

                // The session's remaining data minus the total reported so far; 5000000 remaining
                // and 3500000 used gives 1500000.
                long remaining = 
                    (AppSession.Instance().GetRemainingData() - 
                    traffic);

                // An overdrawn allowance is shown as zero, and StatusChanged is raised.
                if (remaining < 0)
                {
                    remaining = 0;
                    OnStatusChanged(EventArgs.Empty);
                }

                
                ClientUi.Current.setDataRemaining(
                    ShellUtils.FormatByteSize(
                        remaining) ?? "");



                // Plots this report's increase in thousands, cast to int; 500000 more than last
                // time plots 500.
                ClientUi.Current.addGraphPoint(
                    (int)((traffic - lastTraffic) / 1000));

                // Updated only after the UI calls succeed, so a failed report leaves the baseline
                // where it was.
                lastTraffic = traffic;
            }
            catch(Exception ex)
            {
                Logger.Log(
                    StringTable.Get(25340) + ex.ToString());
            }



            
        }

        private void HandleAuthenticated(object sender, 
            EventArgs e)
        {
            Logger.Log(
                StringTable.Get(25359));
            authenticated = true;
            UpdateStatus();
        }


        /// <summary>
        /// Sets exactly one of the two "ready" flags from the current limit check. The registration
        /// message is pushed to the UI in both cases.
        /// </summary>
        private void HandleCountriesChanged(object sender, 
            EventArgs e)
        {
            if (IsDataLimited())
            {
                limitedReady = true;
                UpdateStatus();
                ShowRemainingData();
            }
            else
            {
                unlimitedReady = true;
                UpdateStatus();

                Logger.Log(
                    StringTable.Get(25400));
            }
            string regMessage = 
                AppSession.Instance().GetRegistrationMessage();

            ClientUi.Current.setRegMessage(regMessage);
        }


      

        private void HandlePause(object sender, 
            EventArgs e)
        {
            Logger.Log(
                StringTable.Get(25441));
            paused = true;
            resumed = false;
            UpdateStatus();

        }
        private void HandleResume(object sender, 
            EventArgs e)
        {
            Logger.Log(
                StringTable.Get(25464));
            resumed = true;
            paused = false;
            UpdateStatus();
        }
        private void HandleStop(object sender, 
            EventArgs e)
        {
            Logger.Log(
                StringTable.Get(25497));
            stopped = true;
            UpdateStatus();
        }
        private void HandleExit(object sender, 
            EventArgs e)
        {
            Logger.Log(
                StringTable.Get(25530));
            exited = true;
            UpdateStatus();
        }

        /// <summary>
        /// Returns the monitor to its starting state, so the next UpdateStatus shows only the
        /// disconnected text.
        /// </summary>
        private void HandleDisconnected(object sender, 
            EventArgs e)
        {
            Logger.Log(
                StringTable.Get(25575));

            authenticated = false;
            unlimitedReady = false;
            limitedReady = false;
            paused = false;

            resumed = false;
            stopped = false;
            exited = false;
            UpdateStatus();
        }

        /// <summary>
        /// Returns true only when the session is limited and its remaining data is zero or more. A
        /// negative balance raises StatusChanged and is treated as not limited, so callers take the
        /// unlimited path.
        /// </summary>
        private bool IsDataLimited() //判断是否是有限流量
        {
            if (!AppSession.Instance().IsDataLimited())
                return false;
            long remaining = AppSession.Instance().GetRemainingData();
            if (remaining < 0)
            {
                OnStatusChanged(EventArgs.Empty);
                return false;
            }
            return true;
        }
        private void ShowRemainingData()
        {
            ClientUi.Current.setDataRemaining(
                ShellUtils.FormatByteSize(
                    AppSession.Instance().GetRemainingData()));
        }

        public string GetUsername() //获取用户名
        {
            return this.username;
        }



        /// <summary>
        /// The field is stored before the UI call, so it keeps the new value even when the UI call
        /// throws and the exception is swallowed.
        /// </summary>
        public void SetUsername(string value) 
        {
            this.username = value;
            try
            {
                ClientUi.Current.setUsername(value);
            }
            catch (Exception)
            {
                
               
            }
            

        }
        //获取密码
        public string GetPassword()
        {
            return this.password;
        }
        /// <summary>
        /// Same pattern as SetUsername: the value is stored first, and UI failures are ignored.
        /// </summary>
        public void SetPassword(string value)
        {
            this.password = value;
            try
            {
                ClientUi.Current.setPassword(value);

            }
            catch (Exception)
            {
                
             
            }
           
        }

        public void SetEndpoint(string value)
        {
            this.endpoint = value;
        }
        public string GetEndpoint()
        {
            return this.endpoint;
        }
        public void SetProfileName(string value)
        {
            this.profileName = value;
        }
        public string GetProfileName()
        {
            return this.profileName;
        }

        //连接状态
        private void UpdateStatus()
        {
            // Starts from the disconnected text and overwrites it for each set flag in turn, so
            // the last set flag wins. The order is exited, then stopped, resumed, paused, limited,
            // unlimited and authenticated. For example, with authenticated and limitedReady set
            // and paused also set, the UI shows the paused text.
            ClientUi.Current.setVPNStatus(
                statusDisconnected);
            if (authenticated)
            {
                ClientUi.Current.setVPNStatus(
                    statusAuthenticated);

            }
            if (unlimitedReady)
            {
                ClientUi.Current.setVPNStatus(
                    statusUnlimited);
            }
            if (limitedReady)
            {
                ClientUi.Current.setVPNStatus(
                    statusLimited);
            }
            if (paused)
            {
                ClientUi.Current.setVPNStatus(
                    statusPaused);
            }
            if (resumed)
            {
                ClientUi.Current.setVPNStatus(
                    statusResumed);
            }
            if (stopped)
            {
                ClientUi.Current.setVPNStatus(
                    statusStopped);

            }
            if (exited)
            {
                ClientUi.Current.setVPNStatus(
                    statusExited);
            }
        }

        /// <summary>
        /// Runs AppSession's Run loop on a named thread. The thread is a background thread, so it
        /// does not keep the process alive at exit.
        /// </summary>
        public void StartWorker()
        {

            Thread worker = new Thread(
                AppSession.Instance().Run);
            worker.Name = StringTable.Get(25620);
            worker.IsBackground = true;
            worker.Start();
        }

     

        /// <summary>
        /// Starts the bridge only when IsDataLimited passes; an unlimited session, or one with a
        /// negative balance, starts nothing here.
        /// </summary>
        public void CheckTraffic()
        {
            if (IsDataLimited())
            {
                BridgeClient.GetInstance().StartInBackground();
            }       
        }



        public void Stop()
        {
            BridgeClient.GetInstance().Disconnect();
        }

        /// <summary>
        /// Skips the update when no UI is current.
        /// </summary>
        public void SendStatusMessage(string message)
        {
            if (ClientUi.Current != null) {
                ClientUi.Current.updateTwitter(message);
            }
        }

        /// <summary>
        /// Hashes the password's bytes in the system default encoding with MD5. Each byte is
        /// formatted with a format string taken from StringTable. A leading match of another table
        /// string is then stripped one character per loop pass, and the first ten characters of
        /// what remains are returned.
        /// </summary>
        public string GetPasswordDigest()
        {
            MD5 md5 = MD5.Create();
            byte[] hash = md5.ComputeHash(Encoding.Default.GetBytes(this.password));
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                builder.Append(hash[i].ToString(StringTable.Get(25641)));

            }

            string digest = builder.ToString();
            while (digest.StartsWith(StringTable.Get(16763)))
            {
                digest = digest.Substring(1,digest.Length-1);
            }
            return digest.Substring(0, 10);
        }
    }
}
