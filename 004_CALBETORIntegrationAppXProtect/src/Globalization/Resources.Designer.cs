namespace CALBETOR.Integration.App.XProtect.Globalization {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CALBETOR.Integration.App.XProtect.Globalization.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string ExportListIntrusionsHeader {
            get {
                return ResourceManager.GetString("ExportListIntrusionsHeader", resourceCulture);
            }
        }
        
        public static string ExportListTroubleDetailsHeader {
            get {
                return ResourceManager.GetString("ExportListTroubleDetailsHeader", resourceCulture);
            }
        }
        
        public static string ExportListTroubleDetailsOffHeader {
            get {
                return ResourceManager.GetString("ExportListTroubleDetailsOffHeader", resourceCulture);
            }
        }
        
        public static string GenericEventNameWarning {
            get {
                return ResourceManager.GetString("GenericEventNameWarning", resourceCulture);
            }
        }
        
        public static string XProtectServerGroupHeader {
            get {
                return ResourceManager.GetString("XProtectServerGroupHeader", resourceCulture);
            }
        }
        
        public static string XProtectServerNameLabel {
            get {
                return ResourceManager.GetString("XProtectServerNameLabel", resourceCulture);
            }
        }
        
        public static string XProtectServerPortLabel {
            get {
                return ResourceManager.GetString("XProtectServerPortLabel", resourceCulture);
            }
        }
    }
}
