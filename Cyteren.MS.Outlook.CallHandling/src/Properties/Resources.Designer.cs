namespace Cyteren.MS.Outlook.CallHandling.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Cyteren.MS.Outlook.CallHandling.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap (the handset).
        /// </summary>
        internal static System.Drawing.Bitmap Anruf_Popup_hoerer {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Anruf_Popup_hoerer")));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A dialog is open in Outlook. Please close it first..
        /// </summary>
        internal static string ErrorModal {
            get {
                return ResourceManager.GetString("ErrorModal");
            }
        }
    }
}
