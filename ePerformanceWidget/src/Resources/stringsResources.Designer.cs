namespace ePerformance.Widget.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed class stringsResources {
        
        private static global::System.Resources.ResourceManager _resMgr;
        
        private static global::System.Globalization.CultureInfo _resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        private stringsResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((_resMgr == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ePerformance.Widget.Resources.strings", global::System.Reflection.Assembly.GetExecutingAssembly());
                    global::System.Threading.Thread.MemoryBarrier();
                    _resMgr = temp;
                }
                return _resMgr;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return _resourceCulture;
            }
            set {
                _resourceCulture = value;
            }
        }
        
        public static string ExpressBtn {
            get {
                return ResourceManager.GetString("ExpressBtn", _resourceCulture);
            }
        }
        
        public static string Introduction {
            get {
                return ResourceManager.GetString("Introduction", _resourceCulture);
            }
        }
        
        public static string ReleasedDisk {
            get {
                return ResourceManager.GetString("ReleasedDisk", _resourceCulture);
            }
        }
        
        public static string ReleasedMem {
            get {
                return ResourceManager.GetString("ReleasedMem", _resourceCulture);
            }
        }
    }
}
