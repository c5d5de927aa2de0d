namespace Localizer {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Localizer.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static string FIX_DEVICES_ERROR {
            get {
                return ResourceManager.GetString("FIX_DEVICES_ERROR");
            }
        }
        
        internal static string UI_TITLE_MESSAGEBOX {
            get {
                return ResourceManager.GetString("UI_TITLE_MESSAGEBOX");
            }
        }
    }
}
