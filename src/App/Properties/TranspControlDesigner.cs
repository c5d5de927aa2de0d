/*
 * Design-time helper for TranspControl that sets the control's drag flag when a mouse drag starts
 * on it in the designer and clears it when the mouse leaves.
 */
namespace App.Properties {
    using System.Runtime.CompilerServices;
    using System.Windows.Forms.Design;
    using TranspControl;
    
    
    internal class TranspControlDesigner : ControlDesigner {
        
        private TranspControl.TranspControl transpControl;

        public TranspControlDesigner() : 
                base() {
        }

        protected override void OnMouseDragBegin(int x, int y) {
            base.OnMouseDragBegin(x, y);
            // The designed control is read again on each event, and the cast throws if it is not a
            // TranspControl.
            this.transpControl = ((TranspControl.TranspControl)(this.Control));
            this.transpControl.drag = true;
        }
        
        protected override void OnMouseLeave() {
            base.OnMouseLeave();
            this.transpControl = ((TranspControl.TranspControl)(this.Control));
            this.transpControl.drag = false;
        }
    }
}
