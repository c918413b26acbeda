// Stands in for the Android platform: Android.Runtime (handles, Java collections, resource ids, the
// unhandled-exception hook).
using System;
using System.Collections;
using System.Reflection;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
    }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public class JavaList : ArrayList
    {
    }

    public class JavaDictionary : Hashtable
    {
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception) { Exception = exception; }

        public Exception Exception { get; }

        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>The host reports an exception that reached the platform; true when a handler took it.</summary>
        public static bool RaiseThrowable(Exception exception)
        {
            // Xamarin.Android's RaiseThrowable takes a Java throwable and throws it on the Java
            // side; this stub instead hands a .NET exception to the UnhandledExceptionRaiser
            // handlers and returns their Handled flag.
            var args = new RaiseThrowableEventArgs(exception);
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }
    }

    /// <summary>
    /// Library Resource classes take the application's value for each resource of the same name, as
    /// the Android build does; the host names the application's Resource class.
    /// </summary>
    public static class ResourceIdManager
    {
        private static bool _isUpdated;

        public static Type ApplicationResource { get; set; }

        /// <summary>
        /// Xamarin.Android calls the generated UpdateIdValues of the Resource class its designer
        /// attribute names; here the host must set ApplicationResource, and the fields are copied
        /// by reflection.
        /// </summary>
        public static void UpdateIdValues()
        {
            if (_isUpdated || ApplicationResource == null)
            {
                return;
            }
            _isUpdated = true;

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (var type in types)
                {
                    if (type == null || type == ApplicationResource || type.Name != "Resource" || type.IsNested)
                    {
                        continue;
                    }
                    foreach (var kind in type.GetNestedTypes())
                    {
                        var appKind = ApplicationResource.GetNestedType(kind.Name);
                        if (appKind == null)
                        {
                            continue;
                        }
                        foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static))
                        {
                            var appField = appKind.GetField(field.Name, BindingFlags.Public | BindingFlags.Static);
                            if (!field.IsLiteral && !field.IsInitOnly && appField != null && appField.FieldType == field.FieldType)
                            {
                                field.SetValue(null, appField.GetValue(null));
                            }
                        }
                    }
                }
            }
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string CallPhone = "android.permission.CALL_PHONE";
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
            public const string UseSip = "android.permission.USE_SIP";
        }
    }
}
