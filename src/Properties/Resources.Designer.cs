namespace RecordIt.Properties {
    /// <summary>
    /// Typed access to Resources.resx: the buttons, the highlight images and the tray icons. The
    /// art is plain one-colour placeholder files in src/Resources.
    /// </summary>
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("RecordIt.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static System.Drawing.Bitmap Button_Record {
            get {
                object obj = ResourceManager.GetObject("Button_Record", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Button_Stop {
            get {
                object obj = ResourceManager.GetObject("Button_Stop", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap hud {
            get {
                object obj = ResourceManager.GetObject("hud", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap click_feedback001 {
            get {
                object obj = ResourceManager.GetObject("click_feedback001", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap click_feedback002 {
            get {
                object obj = ResourceManager.GetObject("click_feedback002", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap click_feedback003 {
            get {
                object obj = ResourceManager.GetObject("click_feedback003", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap click_feedback004 {
            get {
                object obj = ResourceManager.GetObject("click_feedback004", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap click_feedback005 {
            get {
                object obj = ResourceManager.GetObject("click_feedback005", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Icon Recordit_Idle {
            get {
                object obj = ResourceManager.GetObject("Recordit_Idle", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon Recordit_Ready {
            get {
                object obj = ResourceManager.GetObject("Recordit_Ready", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon Recordit_Success {
            get {
                object obj = ResourceManager.GetObject("Recordit_Success", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon Recordit_Error {
            get {
                object obj = ResourceManager.GetObject("Recordit_Error", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon stop_01 {
            get {
                object obj = ResourceManager.GetObject("stop_01", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon stop_02 {
            get {
                object obj = ResourceManager.GetObject("stop_02", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon stop_03 {
            get {
                object obj = ResourceManager.GetObject("stop_03", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon stop_04 {
            get {
                object obj = ResourceManager.GetObject("stop_04", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon stop_05 {
            get {
                object obj = ResourceManager.GetObject("stop_05", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon stop_06 {
            get {
                object obj = ResourceManager.GetObject("stop_06", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon stop_07 {
            get {
                object obj = ResourceManager.GetObject("stop_07", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon stop_08 {
            get {
                object obj = ResourceManager.GetObject("stop_08", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon stop_09 {
            get {
                object obj = ResourceManager.GetObject("stop_09", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon stop_10 {
            get {
                object obj = ResourceManager.GetObject("stop_10", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon stop_11 {
            get {
                object obj = ResourceManager.GetObject("stop_11", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon stop_12 {
            get {
                object obj = ResourceManager.GetObject("stop_12", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon stop_13 {
            get {
                object obj = ResourceManager.GetObject("stop_13", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon stop_14 {
            get {
                object obj = ResourceManager.GetObject("stop_14", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon stop_15 {
            get {
                object obj = ResourceManager.GetObject("stop_15", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon stop_16 {
            get {
                object obj = ResourceManager.GetObject("stop_16", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon stop_17 {
            get {
                object obj = ResourceManager.GetObject("stop_17", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon stop_18 {
            get {
                object obj = ResourceManager.GetObject("stop_18", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon spinner_01 {
            get {
                object obj = ResourceManager.GetObject("spinner_01", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon spinner_02 {
            get {
                object obj = ResourceManager.GetObject("spinner_02", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon spinner_03 {
            get {
                object obj = ResourceManager.GetObject("spinner_03", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon spinner_04 {
            get {
                object obj = ResourceManager.GetObject("spinner_04", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon spinner_05 {
            get {
                object obj = ResourceManager.GetObject("spinner_05", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon spinner_06 {
            get {
                object obj = ResourceManager.GetObject("spinner_06", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon spinner_07 {
            get {
                object obj = ResourceManager.GetObject("spinner_07", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon spinner_08 {
            get {
                object obj = ResourceManager.GetObject("spinner_08", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon spinner_09 {
            get {
                object obj = ResourceManager.GetObject("spinner_09", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon spinner_10 {
            get {
                object obj = ResourceManager.GetObject("spinner_10", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon spinner_11 {
            get {
                object obj = ResourceManager.GetObject("spinner_11", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon spinner_12 {
            get {
                object obj = ResourceManager.GetObject("spinner_12", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
    }
}
