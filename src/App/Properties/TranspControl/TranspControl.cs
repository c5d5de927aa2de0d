namespace App.Properties.TranspControl {
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    
    
    /// <summary>
    /// A control whose back colour may be transparent. TranspControlDesigner raises drag while the
    /// control is dragged in the designer.
    /// </summary>
    [Designer(typeof(App.Properties.TranspControlDesigner))]
    public class TranspControl : Control {
        
        public bool drag;
        
        public TranspControl() {
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.BackColor = Color.Transparent;
        }
    }
}
