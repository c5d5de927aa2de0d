/*
 * Runs a setup dialog that installs TAP network adapters by launching a command-line tool, then
 * checks that one is usable. The constructor shows the intro text and the OK button. Clicking OK
 * switches to a waiting state and calls addTapDevices. That method picks the tool and its
 * arguments from the admin check, waits for it to exit, checks the result with deviceExists, and
 * then shows the completion text and the Cancel button, which closes the form. All the static
 * helpers that launch a process store it in the shared static field p.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Management;
using System.Diagnostics;
using System.Security.Principal;
using App.Properties;

namespace RenmeLin.vpn
{
    public class AdapterInstallForm : Form
    {
        private IContainer components;
        private Label lblDescription;
        private Label lblPleaseWait;
        private Label lblComplete;
        private Button btnOk;
        private Button btnCancel;
        private Label lblRenmeLin;
        /// <summary>
        /// Shared by the instance method and the static methods; each launch overwrites it with a
        /// new Process, so it refers only to the most recent one started.
        /// </summary>
        private static Process p;

        public AdapterInstallForm()
        {
            StartPosition = FormStartPosition.CenterScreen;
            InitializeComponent();
            ShellUtils.ScaleFontsForDpi(this);
            // Setting size, maximum and minimum to the same value after the DPI font scaling stops
            // the window from being resized.
            this.Size = new Size(513, 398);
            this.MaximumSize = new Size(513, 398);
            this.MinimumSize = new Size(513, 398);


            // Starting state: only the intro text and OK are visible. Every label sits at (114,
            // 100), so only one of them may be shown at a time.
            lblDescription.Show();
            lblPleaseWait.Hide();
            lblComplete.Hide();

            btnOk.Show();
            btnCancel.Hide();



        }


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdapterInstallForm));
            this.lblDescription = new System.Windows.Forms.Label();
            this.lblPleaseWait = new System.Windows.Forms.Label();
            this.lblComplete = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblRenmeLin = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblDescription
            // 
            this.lblDescription.BackColor = System.Drawing.Color.Transparent;
            this.lblDescription.Font = new System.Drawing.Font("Microsoft YaHei", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDescription.ForeColor = System.Drawing.Color.White;
            this.lblDescription.Location = new System.Drawing.Point(114, 100);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(309, 85);
            this.lblDescription.TabIndex = 0;
            this.lblDescription.Text = "For VPN performance you must give RenmeLin network permission to install 8 high-perfo" +
    "rmance tap network devices; we create one for each cpu core. ";
            // 
            // lblPleaseWait
            // 
            this.lblPleaseWait.AutoSize = true;
            this.lblPleaseWait.BackColor = System.Drawing.Color.Transparent;
            this.lblPleaseWait.Font = new System.Drawing.Font("Microsoft YaHei", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPleaseWait.ForeColor = System.Drawing.Color.White;
            this.lblPleaseWait.Location = new System.Drawing.Point(114, 100);
            this.lblPleaseWait.Name = "lblPleaseWait";
            this.lblPleaseWait.Size = new System.Drawing.Size(270, 16);
            this.lblPleaseWait.TabIndex = 1;
            this.lblPleaseWait.Text = "Adding network interfaces, please wait 15 seconds...";
            // 
            // lblComplete
            // 
            this.lblComplete.AutoSize = true;
            this.lblComplete.BackColor = System.Drawing.Color.Transparent;
            this.lblComplete.Font = new System.Drawing.Font("Microsoft YaHei", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblComplete.ForeColor = System.Drawing.Color.White;
            this.lblComplete.Location = new System.Drawing.Point(114, 100);
            this.lblComplete.Name = "lblComplete";
            this.lblComplete.Size = new System.Drawing.Size(176, 16);
            this.lblComplete.TabIndex = 2;
            this.lblComplete.Text = "Installation complete!";
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(410, 325);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 3;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(410, 325);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblRenmeLin
            // 
            this.lblRenmeLin.AutoSize = true;
            this.lblRenmeLin.BackColor = System.Drawing.Color.Transparent;
            this.lblRenmeLin.Font = new System.Drawing.Font("Microsoft YaHei", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblRenmeLin.ForeColor = System.Drawing.Color.White;
            this.lblRenmeLin.Location = new System.Drawing.Point(114, 45);
            this.lblRenmeLin.Name = "lblRenmeLin";
            this.lblRenmeLin.Size = new System.Drawing.Size(230, 19);
            this.lblRenmeLin.TabIndex = 5;
            this.lblRenmeLin.Text = "Install High-Performance Adapters";
            // 
            // AdapterInstallForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = new System.Drawing.Size(497, 360);
            this.Controls.Add(this.lblRenmeLin);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.lblComplete);
            this.Controls.Add(this.lblPleaseWait);
            this.Controls.Add(this.lblDescription);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "AdapterInstallForm";
            this.Text = "Install High-Performance Adapters";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Returns whether the operating system is 64-bit, and enableDevices uses it to pick
        /// ncpaWow64 over ncpa. The admin checks before it are only printed: the four-argument call
        /// replaces the first result, and if it throws, the result of the no-argument call is kept.
        /// </summary>
        public static bool is64bit()
        {
            // The printed results have no effect on the return value, which depends only on
            // Environment.Is64BitOperatingSystem.
            bool success = DriverProbe.IsAdmin();
            System.Console.WriteLine("admin:" + (success ? "yes" : "NO"));
            try
            {
                success = DriverProbe.IsAdmin("1", null, null, null);
                System.Console.WriteLine("admin:" + (success ? "yes" : "NO"));
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("invalid arguments supplied to function. {0}", ex.Message);
            }
            if (Environment.Is64BitOperatingSystem)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Blocks the UI thread until the installer exits and the device listing has been read. It
        /// is called from btnOk_Click after the waiting state has been painted.
        /// </summary>
        public void addTapDevices()
        {
            try
            {
                bool success = DriverProbe.IsAdmin();
                System.Console.WriteLine("admin:" + (success ? "yes" : "NO"));
                try
                {
                    success = DriverProbe.IsAdmin("1", null, null, null);
                    System.Console.WriteLine("admin:" + (success ? "yes" : "NO"));
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("invalid arguments supplied to function. {0}", ex.Message);
                }
                // success holds the four-argument IsAdmin result, or the no-argument result if
                // that call threw. It decides both the log line and the command chosen below.
                if (success)
                    Logger.Log("Installing adapters for admin user (single shield account/shared process)");
                else
                    Logger.Log("Installing adapters for non-admin user (per process tbcli creation for authentication)");

                p = new Process();
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.EnableRaisingEvents = true;
                var args = ConfigurationManager.tbCliCommand;
                var fn = ConfigurationManager.tbGuiCliCommand;
                // For an admin, the tool at tbCliCommand is run with "bin\tbcli.exe" in its
                // arguments, giving "install --nowait --nodebug --lurch bin\tbcli.exe debug".
                // Otherwise tbGuiCliCommand is run with tbCliCommand in that same position.
                if (success)
                {
                    args = "bin\\tbcli.exe";
                    fn = ConfigurationManager.tbCliCommand;
                }
                p.StartInfo.Arguments = "install --nowait --nodebug --lurch " + args + " debug";
                p.StartInfo.FileName = fn;

                p.Start();

                Logger.Log("wrote to output a bunch of stuff");

                // The output is read to its end first, so the installer never blocks on a full
                // pipe. The wait must come before deviceExists, or the listing could run before the
                // install has created any adapter.
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // A failed check only shows the error box. The form then continues into the
                // completion state below anyway.
                if (!deviceExists())
                {
                    Logger.Log("device doesn't exist error!");
                    MessageBox.Show(Localizer.Resources.FIX_DEVICES_ERROR,
                        Localizer.Resources.UI_TITLE_MESSAGEBOX,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
                lblDescription.Hide();
                lblPleaseWait.Hide();
                lblComplete.Show();
                btnOk.Hide();
                // In the completion state the only button is Cancel, and its handler closes the
                // form.
                btnCancel.Show();
            }
            catch (Exception ex)
            {
                // Any exception is only logged. The form keeps whatever labels and buttons were
                // showing when it was thrown, possibly the waiting state with both buttons hidden.
                Logger.Log("add tap device" + ex.ToString());
            }
        }

        /// <summary>
        /// Runs "listtaps" through tbGuiCliCommand and scans its output line by line. It returns
        /// true at the first line that contains INTERFACE_NAME and neither the unplugged nor the
        /// disabled marker. For example, a line with the name and the disabled marker is logged as
        /// a problem and the scan moves on.
        /// </summary>
        public static bool deviceExists()
        {
            Logger.Log("checking for existing devices");
            p = new Process();
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            p.EnableRaisingEvents = true;
            p.StartInfo.Arguments = "listtaps";
            p.StartInfo.FileName = ConfigurationManager.tbGuiCliCommand;
            p.Start();
            // ReadToEnd returns once the tool closes its output. The process is not waited on
            // beyond that.
            string output = p.StandardOutput.ReadToEnd();
            Logger.Log("listtaps: " + output);
            // Splitting on '\n' alone can leave a trailing '\r' on each line. That does not affect
            // the substring checks.
            foreach (var line in output.Split('\n'))
            {
                try
                {
                    if (line.Contains(ConfigurationManager.INTERFACE_NAME))
                    {
                        if ((!line.Contains(ConfigurationManager.INTERFACE_STATUS_UNPLUGGED) &&
                            (!line.Contains(ConfigurationManager.INTERFACE_STATUS_DISABLED))))
                        {
                            Logger.Log("Device found: " + line);
                            return true;
                        }
                    }
                    // These two checks only log a problem. They never end the loop, so a later
                    // healthy line can still return true.
                    if (line.Contains(ConfigurationManager.INTERFACE_NAME))
                    {
                        if (line.Contains(ConfigurationManager.INTERFACE_STATUS_UNPLUGGED))
                        {
                            Logger.Log("PROBLEM Device exists but UNPLUGGED: " + line);
                        }
                    }
                    if (line.Contains(ConfigurationManager.INTERFACE_NAME))
                    {
                        if (line.Contains(ConfigurationManager.INTERFACE_STATUS_DISABLED))
                        {
                            Logger.Log("PROBLEM Device exists but DISABLED: " + line);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log("error:" + ex.ToString());
                }
            }
            // Reached when no line qualifies, including when the output is empty.
            Logger.Log("no devices!!!");
            return false;

        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            lblDescription.Hide();
            // The form switches to its waiting state, painted before the blocking install starts,
            // and both buttons are hidden while it runs.
            lblPleaseWait.Show();
            lblComplete.Hide();

            btnOk.Hide();
            btnCancel.Hide();
            // Processes pending messages so the waiting text actually appears before addTapDevices
            // blocks the UI thread.
            Application.DoEvents();
            addTapDevices();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Starts the executable with the given arguments and logs everything it prints. It returns
        /// once the output stream closes, without calling WaitForExit or checking the exit code.
        /// </summary>
        public static void doCommand(string executable, string args)
        {
            Logger.Log("do command: " + executable + " " + args);
            p = new Process();
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            p.EnableRaisingEvents = true;
            p.StartInfo.Arguments = args;
            p.StartInfo.FileName = executable;
            p.Start();
            string output = p.StandardOutput.ReadToEnd();
            Logger.Log("output cmd: " + output);
        }
        /// <summary>
        /// Runs the three enable commands one after another with the same executable. ncpaWow64 is
        /// chosen when the operating system is 64-bit and ncpa otherwise.
        /// </summary>
        public static void enableDevices()
        {
            var exe = ConfigurationManager.ncpa;
            // Calling is64bit also runs and prints the two admin checks, but only the
            // operating-system bitness affects this choice.
            if (AdapterInstallForm.is64bit())
            {
                exe = ConfigurationManager.ncpaWow64;
            }
            AdapterInstallForm.doCommand(exe, ConfigurationManager.ENABLE_COMMAND_TUN);
            AdapterInstallForm.doCommand(exe, ConfigurationManager.ENABLE_COMMAND_TAP);
            AdapterInstallForm.doCommand(exe, ConfigurationManager.ENABLE_COMMAND_TAP_NEW);
        }

    }
}
