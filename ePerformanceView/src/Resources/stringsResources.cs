/*
 * Gives the views typed access to their localized strings, each property fetching its entry by
 * name from one lazily created ResourceManager. Lookups use Culture when it is set and otherwise
 * the thread's current UI culture, which is what a null culture passed to GetString means. A name
 * with no entry yields null.
 */
namespace ePerformance.View.Resources {
    /// <summary>
    ///   The views' strings (manifest ePerformance.View.Resources.strings).
    /// </summary>
    internal sealed class stringsResources {
        
        private static global::System.Resources.ResourceManager _resMgr;
        
        private static global::System.Globalization.CultureInfo _resourceCulture;
        
        private stringsResources() {
        }
        
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((_resMgr == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ePerformance.View.Resources.strings", typeof(stringsResources).Assembly);
                    // The barrier keeps the manager from being published before it is fully built;
                    // two threads racing here may each build one, and either serves the same
                    // strings.
                    global::System.Threading.Thread.MemoryBarrier();
                    _resMgr = temp;
                }
                return _resMgr;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return _resourceCulture;
            }
            // Setting it affects every string read afterwards; null returns to the UI culture.
            set {
                _resourceCulture = value;
            }
        }
        
        public static string Record {
            get {
                return ResourceManager.GetString("Record", _resourceCulture);
            }
        }
        
        public static string Show {
            get {
                return ResourceManager.GetString("Show", _resourceCulture);
            }
        }
        
        public static string Hide {
            get {
                return ResourceManager.GetString("Hide", _resourceCulture);
            }
        }
        
        public static string NeedMemoryUpgrade {
            get {
                return ResourceManager.GetString("NeedMemoryUpgrade", _resourceCulture);
            }
        }
        
        public static string NoNeedMemoryUpgrade {
            get {
                return ResourceManager.GetString("NoNeedMemoryUpgrade", _resourceCulture);
            }
        }
    }
}
