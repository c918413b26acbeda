namespace Zentevik.Platform
{
    using System.Reflection;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class PerformanceCountersRes
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal PerformanceCountersRes()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Zentevik.Platform.Strings.PerformanceCountersRes", typeof(PerformanceCountersRes).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string BelowMin
        {
            get
            {
                return ResourceManager.GetString("BelowMin", resourceCulture);
            }
        }

        public static string BelowThreshold
        {
            get
            {
                return ResourceManager.GetString("BelowThreshold", resourceCulture);
            }
        }

        public static string Bottleneck
        {
            get
            {
                return ResourceManager.GetString("Bottleneck", resourceCulture);
            }
        }

        public static string LeakAlert
        {
            get
            {
                return ResourceManager.GetString("LeakAlert", resourceCulture);
            }
        }

        public static string OverMax
        {
            get
            {
                return ResourceManager.GetString("OverMax", resourceCulture);
            }
        }

        public static string OverThreshold
        {
            get
            {
                return ResourceManager.GetString("OverThreshold", resourceCulture);
            }
        }

        public static string SeriousLeakAlert
        {
            get
            {
                return ResourceManager.GetString("SeriousLeakAlert", resourceCulture);
            }
        }
    }
}
