// Stand-in for the Unity engine: the Android device (JNI and Java objects) and the Social sign-in
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public struct jvalue { }

    // A pretend Java object: a class name and fields. The calls the scripts make answer as a device would,
    // except that the package has no signatures.
    public class AndroidJavaObject : IDisposable
    {
        static readonly Dictionary<IntPtr, object> handles = new Dictionary<IntPtr, object>();
        static long nextHandle;

        internal readonly string className;
        internal readonly Dictionary<string, object> fields = new Dictionary<string, object>();

        internal AndroidJavaObject(string className) { this.className = className; }

        /// <summary>
        /// Each call registers and returns a new handle, while Unity returns the same underlying
        /// Java reference every time for one object.
        /// </summary>
        public IntPtr GetRawObject() => Handle(this);
        /// <summary>
        /// Does nothing, whereas Unity's Dispose releases the Java reference; the handle table here
        /// keeps every object it was given.
        /// </summary>
        public void Dispose() { }

        internal static IntPtr Handle(object o)
        {
            var h = new IntPtr(++nextHandle);
            handles[h] = o;
            return h;
        }

        internal static object FromHandle(IntPtr h)
            => handles.TryGetValue(h, out var o) ? o : throw new InvalidOperationException("java.lang.NullPointerException");

        public T Get<T>(string fieldName) => fields.TryGetValue(fieldName, out var v) ? (T)v
            : throw new InvalidOperationException("java.lang.NoSuchFieldError: " + fieldName);

        public T GetStatic<T>(string fieldName)
        {
            object v = (className, fieldName) switch
            {
                ("com.unity3d.player.UnityPlayer", "currentActivity") => new AndroidJavaObject("android.app.Activity"),
                ("android.content.pm.PackageManager", "GET_SIGNATURES") => 64,
                _ => throw new InvalidOperationException("java.lang.NoSuchFieldError: " + fieldName),
            };
            return (T)v;
        }

        /// <summary>
        /// The arguments are ignored and only the method name picks the answer, whereas Unity
        /// passes them to the Java method.
        /// </summary>
        public T Call<T>(string methodName, params object[] args) => (T)Invoke(methodName);

        internal object Invoke(string methodName)
        {
            switch (className, methodName)
            {
                case ("android.app.Activity", "getPackageName"): return Application.identifier;
                case ("android.app.Activity", "getPackageManager"): return new AndroidJavaObject("android.content.pm.PackageManager");
                case ("android.app.Activity", "getFilesDir"):
                    var file = new AndroidJavaObject("java.io.File");
                    // Answers with the host data folder, not the app's private files directory
                    // that a device returns.
                    file.fields["path"] = StandIn.Engine.DataPath;
                    return file;
                case ("java.io.File", "getAbsolutePath"): return fields["path"];
                case ("android.content.pm.PackageManager", "getPackageInfo"):
                    var info = new AndroidJavaObject("android.content.pm.PackageInfo");
                    info.fields["signatures"] = new AndroidJavaObject[0];
                    return info;
                default: throw new InvalidOperationException("java.lang.NoSuchMethodError: " + methodName);
            }
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    // Handles stand for Java objects, classes and method ids; a method runs on the object it is called on.
    public static class AndroidJNI
    {
        public static IntPtr FindClass(string name) => AndroidJavaObject.Handle(name);

        public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
            => AndroidJavaObject.Handle(Call(obj, methodID));

        public static string CallStringMethod(IntPtr obj, IntPtr methodID, jvalue[] args) => (string)Call(obj, methodID);

        static object Call(IntPtr obj, IntPtr methodID)
            => ((AndroidJavaObject)AndroidJavaObject.FromHandle(obj)).Invoke((string)AndroidJavaObject.FromHandle(methodID));
    }

    public static class AndroidJNIHelper
    {
        public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature)
            => AndroidJavaObject.Handle(methodName);
    }

    public static class Social
    {
        public static ILocalUser localUser { get; } = new StandIn.LocalUser();
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}

namespace StandIn
{
    // Signed out until Authenticate is answered (Engine.SignInAnswer).
    internal sealed class LocalUser : UnityEngine.SocialPlatforms.ILocalUser
    {
        public bool authenticated => Engine.SignedIn;
        public void Authenticate(Action<bool> callback)
        {
            Engine.SignedIn = Engine.SignInAnswer;
            callback?.Invoke(Engine.SignInAnswer);
        }
    }
}
