// Stands in for the engine's Android Java bridge (AndroidJavaObject/AndroidJavaClass): answers from a small table of the Android calls the game makes, defaults otherwise.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        /// <summary>The app's manifest meta-data (Bundle.getString answers from it; a missing key gives null).</summary>
        public static readonly Dictionary<string, string> MetaData = new Dictionary<string, string>();

        static readonly object Unknown = new object();

        public AndroidJavaObject(string className, params object[] args)
        {
            ClassName = className;
        }

        /// <summary>The Java class this object is an instance of (stand-in only).</summary>
        public string ClassName { get; }

        public void Call(string methodName, params object[] args) => Answer(methodName, args);
        public T Call<T>(string methodName, params object[] args) => Convert<T>(Answer(methodName, args));
        public void CallStatic(string methodName, params object[] args) => Answer(methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) => Convert<T>(Answer(methodName, args));
        public T Get<T>(string fieldName) => Convert<T>(FieldValue(fieldName));
        public T GetStatic<T>(string fieldName) => Convert<T>(FieldValue(fieldName));
        public void Dispose() { }

        object FieldValue(string name)
        {
            switch (ClassName + "." + name)
            {
                case "com.unity3d.player.UnityPlayer.currentActivity": return new AndroidJavaObject("android.app.Activity");
                case "android.content.pm.PackageManager.GET_META_DATA": return 128;
                case "android.content.pm.ApplicationInfo.metaData": return new AndroidJavaObject("android.os.Bundle");
                case "android.content.pm.ApplicationInfo.packageName": return Application.identifier;
            }
            return Unknown;
        }

        /// <summary>The known calls; any other call does nothing and answers "" for a string, a new object for an object, else the default.</summary>
        object Answer(string method, object[] args)
        {
            switch (ClassName + "." + method)
            {
                case "android.app.Activity.getPackageManager": return new AndroidJavaObject("android.content.pm.PackageManager");
                case "android.app.Activity.getContentResolver": return new AndroidJavaObject("android.content.ContentResolver");
                case "android.app.Activity.getPackageName": return Application.identifier;
                case "android.content.pm.PackageManager.getApplicationInfo": return new AndroidJavaObject("android.content.pm.ApplicationInfo");
                case "android.os.Bundle.getString":
                    return args.Length > 0 && MetaData.TryGetValue(args[0] as string ?? "", out var v) ? v : null;
                case "android.provider.Settings$Secure.getString": return SystemInfo.deviceUniqueIdentifier;
            }
            return Unknown;
        }

        static T Convert<T>(object value)
        {
            if (value is T t) return t;
            if (value == Unknown)
            {
                if (typeof(T) == typeof(string)) return (T)(object)"";
                if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject("java.lang.Object");
                return default;
            }
            return value == null ? default : (T)System.Convert.ChangeType(value, typeof(T));
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
