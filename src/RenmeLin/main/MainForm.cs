namespace RenmeLin.main {
    using App.Properties;
    using RenmeLin.vpn;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// The main window: sign-in boxes, the country dial with its CountryPanel, the power button,
    /// the status labels and a graph of the traffic points. Its set and update methods are called
    /// from background threads and marshal through Invoke.
    /// </summary>
    public class MainForm : Form {
        private TextBox txtUsername = new TextBox();
        private TextBox txtPassword = new TextBox();
        private Button btnSignIn = new Button();
        private CheckBox btnPower = new CheckBox();
        private PictureBox countryKnob = new PictureBox();
        private PictureBox[] countryLines = new PictureBox[6];
        private Label[] countryLabels = new Label[6];
        private Label lblStatus;
        private Label lblData;
        private Label lblRegMessage;
        private Label lblTwitter;
        private Panel graph = new Panel();
        private List<int> graphPoints = new List<int>();

        public MainForm() {
            ClientUi.Current = this;
            this.Text = "RenmeLin";
            this.ClientSize = new Size(720, 520);

            this.AddLabel("Username", new Point(20, 20), 80);
            this.txtUsername.Bounds = new Rectangle(100, 17, 150, 22);
            this.AddLabel("Password", new Point(270, 20), 80);
            this.txtPassword.Bounds = new Rectangle(350, 17, 150, 22);
            this.txtPassword.UseSystemPasswordChar = true;
            this.btnSignIn.Bounds = new Rectangle(520, 15, 90, 26);
            this.btnSignIn.Text = "Sign in";
            this.btnSignIn.Click += new EventHandler(this.OnSignInClick);
            this.Controls.AddRange(new Control[] { this.txtUsername, this.txtPassword, this.btnSignIn });

            // Slots 0 to 2 run down the left of the knob, slots 3 to 5 up its right.
            this.countryKnob.Bounds = new Rectangle(328, 190, 64, 64);
            this.countryKnob.BackColor = Color.DarkGray;
            this.countryKnob.SizeMode = PictureBoxSizeMode.StretchImage;
            this.Controls.Add(this.countryKnob);
            // Each row holds a left and a right slot: 0 and 5 at 185, 1 and 4 at 221, 2 and 3 at
            // 257.
            int[] rows = new int[] { 185, 221, 257, 257, 221, 185 };
            for (int i = 0; i < 6; i++) {
                bool left = i < 3;
                this.countryLines[i] = new PictureBox();
                this.countryLines[i].Bounds = new Rectangle(left ? 280 : 395, rows[i], 45, 3);
                this.countryLines[i].BackColor = Color.Gray;
                // Labels sit 10 pixels above their line. Left labels end at 275 and right ones
                // start at 445, outside the lines.
                this.countryLabels[i] = this.AddLabel("", new Point(left ? 140 : 445, rows[i] - 10), 135);
                this.Controls.Add(this.countryLines[i]);
            }

            this.btnPower.Appearance = Appearance.Button;
            this.btnPower.TextAlign = ContentAlignment.MiddleCenter;
            this.btnPower.Bounds = new Rectangle(320, 290, 80, 30);
            this.btnPower.Text = "Power";
            this.btnPower.CheckedChanged += new EventHandler(this.OnPowerChanged);
            this.Controls.Add(this.btnPower);

            this.lblStatus = this.AddLabel("", new Point(20, 340), 680);
            this.lblData = this.AddLabel("", new Point(20, 365), 680);
            this.lblRegMessage = this.AddLabel("", new Point(20, 390), 680);
            this.lblTwitter = this.AddLabel("", new Point(20, 415), 680);
            this.graph.Bounds = new Rectangle(20, 445, 680, 60);
            this.graph.BorderStyle = BorderStyle.FixedSingle;
            this.graph.Paint += new PaintEventHandler(this.OnGraphPaint);
            this.Controls.Add(this.graph);

            // Added last so it sits behind the dial; it wires itself once its parent is this form.
            this.Controls.Add(new CountryPanel());
            // The adapter check waits for the first Shown, so the install dialog has a visible
            // owner.
            this.Shown += new EventHandler(this.OnFirstShown);
        }

        private Label AddLabel(string text, Point location, int width) {
            Label label = new Label();
            label.Text = text;
            label.Bounds = new Rectangle(location, new Size(width, 22));
            this.Controls.Add(label);
            return label;
        }

        private void OnFirstShown(object sender, EventArgs e) {
            // enableDevices runs whether or not the dialog was shown or installed anything.
            if (!AdapterInstallForm.deviceExists()) {
                new AdapterInstallForm().ShowDialog(this);
            }
            AdapterInstallForm.enableDevices();
        }

        private void OnSignInClick(object sender, EventArgs e) {
            VpnMonitor.Instance().SetUsername(this.txtUsername.Text);
            VpnMonitor.Instance().SetPassword(this.txtPassword.Text);
            // The credentials are handed over before the worker starts, because the worker reads
            // them.
            VpnMonitor.Instance().StartWorker();
        }

        private void OnPowerChanged(object sender, EventArgs e) {
            if (this.btnPower.Checked) {
                VpnMonitor.Instance().CheckTraffic();
            }
            else {
                VpnMonitor.Instance().Stop();
            }
        }

        /// <summary>
        /// This only restarts while power is on. Stop comes first so the tunnel reconnects for the
        /// new country.
        /// </summary>
        public void countryChanged() {
            if (this.btnPower.Checked) {
                VpnMonitor.Instance().Stop();
                VpnMonitor.Instance().CheckTraffic();
            }
        }

        public PictureBox getCountryKnob() {
            return this.countryKnob;
        }

        public PictureBox[] getLines() {
            return this.countryLines;
        }

        public Label[] getCountryLabels() {
            return this.countryLabels;
        }

        public void setVPNStatus(string status) {
            this.SetText(this.lblStatus, status);
        }

        public void setDataRemaining(string data) {
            this.SetText(this.lblData, data);
        }

        public void setRegMessage(string message) {
            this.SetText(this.lblRegMessage, message);
        }

        public void updateTwitter(string message) {
            this.SetText(this.lblTwitter, message);
        }

        public void setUsername(string username) {
            this.SetText(this.txtUsername, username);
        }

        public void setPassword(string password) {
            this.SetText(this.txtPassword, password);
        }

        /// <summary>
        /// Invoke blocks the caller until the UI thread runs the delegate. graphPoints is therefore
        /// only touched on the UI thread, where painting also reads it.
        /// </summary>
        public void addGraphPoint(int point) {
            MethodInvoker method = delegate() {
                this.graphPoints.Add(point);
                this.graph.Invalidate();
            };
            this.Invoke(method);
        }

        /// <summary>
        /// This marshals like addGraphPoint, so background threads may call the set methods.
        /// </summary>
        private void SetText(Control control, string text) {
            MethodInvoker method = delegate() {
                control.Text = text;
            };
            this.Invoke(method);
        }

        private void OnGraphPaint(object sender, PaintEventArgs e) {
            // The newest points fill the graph from the right, 10 pixels apart, scaled to the
            // largest point shown.
            int count = Math.Min(this.graphPoints.Count, this.graph.Width / 10);
            // DrawLines needs at least two points.
            if (count < 2) {
                return;
            }
            List<int> shown = this.graphPoints.GetRange(this.graphPoints.Count - count, count);
            // The floor of 1 avoids a division by zero when every shown point is zero.
            int top = Math.Max(1, shown.Max());
            Point[] line = new Point[count];
            for (int i = 0; i < count; i++) {
                // With Height 60 and top 1048, a point of 1048 lands at y 2 and a point of 0 at y
                // 58. The newest point is 10 pixels in from the right.
                line[i] = new Point(this.graph.Width - 10 * (count - i), this.graph.Height - 2 - shown[i] * (this.graph.Height - 4) / top);
            }
            e.Graphics.DrawLines(Pens.DarkGreen, line);
        }
    }
}
