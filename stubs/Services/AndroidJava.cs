// Stand-in for Unity's Android bridge (AndroidJavaClass/AndroidJavaObject): there is no Android app on this machine.
namespace UnityEngine
{
    /// <summary>
    /// A Java object of the given class. Only the members the game reaches are answered: the
    /// activity has no package name (no Android app runs here, so the licence check refuses), the
    /// package manager knows no installer, and Google Play services report available (0), since
    /// the Play Games stand-in is there, unless the host sets another result.
    /// </summary>
    public class AndroidJavaObject
    {
        /// <summary>Host side: what isGooglePlayServicesAvailable answers (0 available, e.g. 1 missing on the device).</summary>
        public static int PlayServicesResult;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void HookEngine()
        {
            Engine.Resetting += () => PlayServicesResult = 0;
        }

        public AndroidJavaObject(string _className)
        {
            ClassName = _className;
        }

        internal string ClassName { get; }

        public T Call<T>(string _methodName, params object[] _args)
        {
            object result = (ClassName, _methodName) switch
            {
                ("android.app.Activity", "getPackageName") => null,
                ("android.app.Activity", "getPackageManager") => new AndroidJavaObject("android.content.pm.PackageManager"),
                ("android.content.pm.PackageManager", "getInstallerPackageName") => null,
                ("com.google.android.gms.common.GoogleApiAvailability", "isGooglePlayServicesAvailable") => PlayServicesResult,
                _ => throw new AndroidJavaException("java.lang.NoSuchMethodError: " + ClassName + "." + _methodName),
            };
            return result == null ? default : (T)result;
        }
    }

    /// <summary>A Java class: its static fields and methods.</summary>
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string _className)
            : base(_className)
        {
        }

        public T GetStatic<T>(string _fieldName)
        {
            object result = (ClassName, _fieldName) switch
            {
                ("com.unity3d.player.UnityPlayer", "currentActivity") => new AndroidJavaObject("android.app.Activity"),
                _ => throw new AndroidJavaException("java.lang.NoSuchFieldError: " + ClassName + "." + _fieldName),
            };
            return (T)result;
        }

        public T CallStatic<T>(string _methodName, params object[] _args)
        {
            object result = (ClassName, _methodName) switch
            {
                ("com.google.android.gms.common.GoogleApiAvailability", "getInstance") => new AndroidJavaObject(ClassName),
                _ => throw new AndroidJavaException("java.lang.NoSuchMethodError: " + ClassName + "." + _methodName),
            };
            return (T)result;
        }
    }

    /// <summary>A Java exception reaching C#: here, a member the stand-in does not have.</summary>
    public class AndroidJavaException : System.Exception
    {
        public AndroidJavaException(string _message)
            : base(_message)
        {
        }
    }
}
