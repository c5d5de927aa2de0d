/*
 * Drives a six-position country dial on the main form. A static table of up to six (name, code)
 * slots, where a slot with an empty name is unused, is mapped onto the form's knob image, labels
 * and line pictures. Country lists arrive through the AppSession CountriesChanged event and are
 * trimmed to six. When a list differs from the current table, the labels are hidden and shown
 * again, and the session's selected code is applied again. Clicking the knob steps through the
 * filled slots in order, and each selection is written back to the session.
 */
namespace RenmeLin.main {
    using App.Properties;
    using System;
    using System.Drawing;
    using System.Media;
    using System.Windows.Forms;

    public class CountryPanel : Panel {
        private int selectedIndex;
        private PictureBox countryKnob;
        private MainForm mainForm;
        private Label[] countryLabels = new Label[6];
        private PictureBox[] countryLines = new PictureBox[6];
        private static string[][] defaultCountries;
        /// <summary>
        /// Static, so every CountryPanel shares one table; each entry is a two-element array
        /// holding the name and then the code.
        /// </summary>
        private static string[][] countries;
        private SoundPlayer clickSound = new SoundPlayer(Resources2.ON_sound);
        /// <summary>
        /// Indexed by raw slot rather than by filled-slot index, so a country keeps its knob
        /// position even when earlier slots are empty.
        /// </summary>
        private Bitmap[] dialImages = new Bitmap[] {
                Resources2.country_dial_top_left,
                Resources2.country_dial_middle_left,
                Resources2.country_dial_bottom_left,
                Resources2.country_dial_bottom_right,
                Resources2.country_dial_middle_right,
                Resources2.country_dial_top_right};
        
        public CountryPanel() {
            // Resets the shared table to the default entries, sharing the same inner arrays rather
            // than copying them.
            Array.Copy(defaultCountries, countries, defaultCountries.Length);
            // OnCountriesChanged marshals its UI work through Invoke, so this event need not be
            // raised on the UI thread.
            AppSession.Instance().CountriesChanged += new AppSession.CountriesChangedHandler(this.OnCountriesChanged);
            // The knob, labels and lines belong to MainForm and are only wired up once the panel
            // is placed on it.
            this.ParentChanged += new EventHandler(this.OnParentChanged);
        }

        static CountryPanel() {
            defaultCountries = new string[6][] {
                    new string[] {
                            StringTable.Get(23908),
                            StringTable.Get(16763)},
                    new string[] {
                            "",
                            ""},
                    new string[] {
                            StringTable.Get(16427),
                            StringTable.Get(16969)},
                    new string[] {
                            "",
                            ""},
                    new string[] {
                            "",
                            ""},
                    new string[] {
                            "",
                            ""}};
            // Clone is shallow, so the inner arrays are shared with defaultCountries.
            countries = ((string[][])(defaultCountries.Clone()));
        }
        
        private void OnCountriesChanged(object sender, EventArgs e) {
            bool changed;
            int count;
            string[][] array;
            MethodInvoker method;

            if (AppSession.Instance().isInitialized()) {
                changed = false;
                // Caps the list at six slots: a session list of 8 entries keeps entries 0 to 5,
                // while a list of 4 keeps all 4, which leaves the table shorter than six.
                count = (AppSession.Instance().Countries().Length > 6) ? 6 : AppSession.Instance().Countries().Length;
                array = new string[(count)][];
                Array.Copy(AppSession.Instance().Countries(), 0, array, 0, array.Length);

                if (CountriesEqual(array, countries)) {
                    changed = false;
                }
                else {
                    changed = true;
                }

                // The table is replaced even when the lists are equal, and before the UI refresh,
                // so later lookups see the new list.
                countries = ((string[][])(array.Clone()));

                if (!changed) {
                    return;
                }
                
                method = delegate(){
                    this.RefreshCountries();
                };

                // Invoke blocks until RefreshCountries has run on the UI thread, so the selection
                // below sees the new labels.
                this.Invoke(method);
                // If the selected code is absent from the new list, this falls back to the first
                // filled slot.
                this.setCountryToCode(AppSession.Instance().GetSelectedCountryCode());
            }
        }
        
        /// <summary>
        /// Compares lengths first, then the name and code of each entry by string value, so the
        /// order of entries matters.
        /// </summary>
        private bool CountriesEqual(string[][] first, string[][] second) {
            if ((first.Length != second.Length)) {
                return false;
            }
            for (int i = 0; (i < first.Length); i = (i + 1)) {
                if (((first[i][0] != second[i][0]) 
                            || (first[i][1] != second[i][1]))) {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Looks for any filled name in slot 3 or above, the right side of the knob.
        /// </summary>
        private bool HasRightSideCountries() {
            int i = 3;
            while ((i < countries.GetLength(0))) {
                if ((countries[i][0].Length > 0)) {
                    return true;
                }
                i = (i + 1);
            }
            return false;
        }
        
        private void RefreshCountries() {
            if (this.HasRightSideCountries()) {
                this.Location = new Point(315, 172);
            }
            else {
                this.Location = new Point(350, 171);
            }
            this.HideCountries();

            if (countries == null) {
                countries = defaultCountries;
            }

            this.ShowCountries(countries);
        }
        
        public void OnParentChanged(object sender, EventArgs e) {
            // Ignores any parent other than MainForm, including removal, where Parent becomes
            // null.
            if (!(this.Parent is MainForm)) {
                return;
            }
            this.mainForm = ((MainForm)(this.Parent));
            this.countryKnob = this.mainForm.getCountryKnob();
            // Replaces the placeholder arrays from the field initializers with the form's own
            // controls, indexed by slot like dialImages.
            this.countryLines = this.mainForm.getLines();
            this.countryLabels = this.mainForm.getCountryLabels();
            this.countryKnob.Click += new EventHandler(this.OnKnobClick);
            this.RefreshCountries();
        }
        
        /// <summary>
        /// Counts the filled slots; valid indices for the index-based accessors below run from 0 to
        /// this count minus one.
        /// </summary>
        private int CountryCount() {
            int count = 0;
            int slot = 0;
            while ((slot < countries.GetLength(0))) {
                if ((countries[slot][0].Length > 0)) {
                    count = (count + 1);
                }
                slot = (slot + 1);
            }
            return count;
        }
        
        /// <summary>
        /// Takes an index among the filled slots, not a raw slot.
        /// </summary>
        private string GetCountryCode(int index) {
            return countries[GetSlotIndex(index)][1];
        }
        
        private string GetCountryName(int index) {
            return countries[GetSlotIndex(index)][0];
        }
        
        private Bitmap GetDialImage(int index) {
            return this.dialImages[GetSlotIndex(index)];
        }
        
        private Label GetCountryLabel(int index) {
            return this.countryLabels[GetSlotIndex(index)];
        }
        
        private PictureBox GetCountryLine(int index) {
            return this.countryLines[GetSlotIndex(index)];
        }
        
        /// <summary>
        /// Returns the filled-slot index of the first matching code, or 0 if none matches, so an
        /// unknown code selects the first country.
        /// </summary>
        private int FindCountryIndex(string countryCode) {
            int i = 0;

            while ((i < this.CountryCount())) {
                string code = this.GetCountryCode(i);
                if ((code == countryCode)) {
                    return i;
                }

                i = (i + 1);
            }
            return 0;
        }
        
        /// <summary>
        /// Maps the index-th filled slot to its raw position. With names in slots 0 and 3 only,
        /// index 0 gives 0 and index 1 gives 3. An index at or past CountryCount gives -1, which
        /// makes the callers' array lookups throw.
        /// </summary>
        private int GetSlotIndex(int index) {
            int count = 0;
            int slot = 0;
            while ((slot < countries.GetLength(0))) {
                if ((countries[slot][0].Length > 0)) {
                    if ((count == index)) {
                        return slot;
                    }
                }
                if ((countries[slot][0].Length > 0)) {
                    count = (count + 1);
                }
                slot = (slot + 1);
            }
            return -1;
        }
        
        public void setCountryToCode(string countryCode) {
            MethodInvoker method;
            int countryIndex = FindCountryIndex(countryCode);
            // The index is found on the calling thread; only SelectCountry, which changes the knob
            // image, runs on the UI thread.
            method = delegate(){
                this.SelectCountry(countryIndex);
            };

            this.Invoke(method);
        }
        
        

        private void SelectCountry(int countryIndex) {
            selectedIndex = countryIndex;
            Logger.printOut((StringTable.Get(23781) + countryIndex));
            Logger.printOut((StringTable.Get(23834) + (this.GetCountryName(countryIndex) + (StringTable.Get(23869) + this.GetCountryCode(countryIndex)))));
            countryKnob.Image = this.GetDialImage(countryIndex);
            // Writes the choice back to the session, so GetSelectedCountryCode returns it when the
            // list is next refreshed.
            AppSession.Instance().SetSelectedCountryCode(this.GetCountryCode(countryIndex));
        }
        
        private void OnKnobClick(object sender, EventArgs e) {
            // Steps to the next filled slot and wraps around: with 3 countries, index 2 goes to 0.
            this.selectedIndex = ((this.selectedIndex + 1) % this.CountryCount());
            this.SelectCountry(selectedIndex);
            // The main form is notified only after SelectCountry has updated the session.
            mainForm.countryChanged();
            clickSound.Play();
            // Raises the panel's own Click for any subscribers.
            base.OnClick(e);
        }
        
        private void ShowCountries(string[][] countryList) {
            int i = 0;
            // Walks only the filled slots, so empty slots stay as HideCountries left them.
            while ((i < this.CountryCount())) {
                int slot = this.GetSlotIndex(i);
                Label label = this.GetCountryLabel(i);
                PictureBox box = this.GetCountryLine(i);
                label.Text = this.GetCountryName(i);
                // Slots 3 to 5 on the right of the knob are aligned left and slots 0 to 2 aligned right,
                // so text faces away from the knob.
                if ((slot > 2)) {
                    label.TextAlign = ContentAlignment.MiddleLeft;
                }
                else {
                    label.TextAlign = ContentAlignment.MiddleRight;
                }
                if ((countries[slot][0].Length > 0)) {
                    label.Visible = true;
                    box.Visible = true;
                }
                i = (i + 1);
            }
        }
        
        private void HideCountries() {
            // Hides the label and line of every slot, whether or not it was filled.
            for (int i = 0; (i < this.countryLabels.Length); i = (i + 1)) {
                Label label = this.countryLabels[i];
                label.Visible = false;
                PictureBox box = this.countryLines[i];
                box.Visible = false;
                // Repaints the line at once rather than waiting for the queued invalidation.
                box.Refresh();
            }
            this.Invalidate();
        }
    }
}
