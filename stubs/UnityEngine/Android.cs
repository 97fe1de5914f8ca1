// Stand-in for Unity's Java bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaRunnable,
// AndroidJavaException) and for the plain Android device behind it, as GooglePlaySync and GIF call
// them. The device's Java side is modelled class by class (by class and method name) inside this
// file: UnityPlayer's current activity (package name, cache dir = Application.temporaryCachePath,
// class loader, startActivity printing the intent), android.os.Build, Intent and Uri, and
// dalvik.system.DexClassLoader, which hands back a class by the name asked for. The one such
// class modelled is the licence check
// com.unity3d.plugin.lvl.ServiceBinder; it stands for Google Play's licence server and always
// refuses: create() answers NOT_LICENSED with no signed data and runs the callback. There is a Java
// VM only when Application.platform is Android; elsewhere no class resolves (GetRawClass is zero).
// Anything not modelled throws AndroidJavaException, as a missing Java class or method does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public sealed class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message)
        {
        }
    }

    public class AndroidJavaObject
    {
        private readonly string className;
        private readonly AndroidDevice.JavaObject instance;

        public AndroidJavaObject(string className, params object[] args)
        {
            AndroidDevice.RequireClass(className);
            this.className = className;
            instance = AndroidDevice.New(className, AndroidDevice.ToJava(args));
        }

        internal AndroidJavaObject(string className, AndroidDevice.JavaObject instance)
        {
            this.className = className;
            this.instance = instance;
        }

        public void Call(string methodName, params object[] args)
        {
            AndroidDevice.Invoke(Self(methodName), methodName, AndroidDevice.ToJava(args));
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return AndroidDevice.FromJava<T>(AndroidDevice.Invoke(Self(methodName), methodName, AndroidDevice.ToJava(args)));
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return AndroidDevice.FromJava<T>(AndroidDevice.InvokeStatic(className, methodName, AndroidDevice.ToJava(args)));
        }

        public T Get<T>(string fieldName)
        {
            AndroidDevice.JavaObject self = Self(fieldName);
            object value;
            if (!self.Fields.TryGetValue(fieldName, out value))
            {
                throw new AndroidJavaException("java.lang.NoSuchFieldError: no field with name='" + fieldName + "' in class " + self.Class);
            }
            return AndroidDevice.FromJava<T>(value);
        }

        public T GetStatic<T>(string fieldName)
        {
            return AndroidDevice.FromJava<T>(AndroidDevice.GetStatic(className, fieldName));
        }

        /// <summary>The JNI handle of the class, or zero where the class does not resolve (no Java VM).</summary>
        public IntPtr GetRawClass()
        {
            // This gives the class's place in SystemClasses plus one, not a JNI class reference,
            // so the number means nothing to AndroidJNI calls; Unity gives a real global reference
            // on Android.
            return AndroidDevice.ClassHandle(className);
        }

        internal AndroidDevice.JavaObject JavaInstance
        {
            get { return instance; }
        }

        private AndroidDevice.JavaObject Self(string member)
        {
            AndroidDevice.RequireVM();
            if (instance == null)
            {
                throw new AndroidJavaException("java.lang.NoSuchMethodError: no non-static member '" + member + "' on class object " + className);
            }
            return instance;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, (AndroidDevice.JavaObject)null)
        {
            // Outside Android the class is left unresolved (GetRawClass is zero), as Unity does.
            if (AndroidDevice.HasVM)
            {
                AndroidDevice.RequireClass(className);
            }
        }
    }

    /// <summary>The device's Java side: the classes modelled and their methods.</summary>
    internal static class AndroidDevice
    {
        internal sealed class JavaObject
        {
            public readonly string Class;
            public readonly Dictionary<string, object> Fields = new Dictionary<string, object>();
            /// <summary>What the object holds that Java keeps out of its fields.</summary>
            public object State;

            public JavaObject(string cls)
            {
                Class = cls;
            }

            public override string ToString()
            {
                return Class == "android.net.Uri" ? (string)State : Class + "@" + GetHashCode().ToString("x");
            }
        }

        private const string PackageName = "com.Company.ProductName";
        private const string ServiceBinderClass = "com.unity3d.plugin.lvl.ServiceBinder";
        // The licence server's answer for an account that does not own the app (LVL's NOT_LICENSED).
        private const int NOT_LICENSED = 0x1;

        /// <summary>Classes the device has; the jar-only ServiceBinder is found through a DexClassLoader.</summary>
        private static readonly string[] SystemClasses =
        {
            "android.os.Build",
            "android.content.Intent",
            "android.net.Uri",
            "java.io.File",
            "java.lang.Class",
            "java.lang.reflect.Constructor",
            "dalvik.system.DexClassLoader",
            "dalvik.system.PathClassLoader",
            "com.unity3d.player.UnityPlayer",
            "com.unity3d.player.UnityPlayerActivity",
        };

        private static JavaObject activity;

        public static bool HasVM
        {
            get { return Application.platform == RuntimePlatform.Android; }
        }

        public static void RequireVM()
        {
            if (!HasVM)
            {
                throw new AndroidJavaException("No Java VM: not running on Android.");
            }
        }

        public static void RequireClass(string className)
        {
            RequireVM();
            if (Array.IndexOf(SystemClasses, className) < 0)
            {
                throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
            }
        }

        public static IntPtr ClassHandle(string className)
        {
            int index = HasVM ? Array.IndexOf(SystemClasses, className) : -1;
            return index < 0 ? IntPtr.Zero : new IntPtr(index + 1);
        }

        private static JavaObject Activity
        {
            get
            {
                if (activity == null)
                {
                    activity = new JavaObject("com.unity3d.player.UnityPlayerActivity");
                }
                return activity;
            }
        }

        public static object[] ToJava(object[] args)
        {
            if (args == null)
            {
                return new object[] { null };
            }
            return args.Select(ToJava).ToArray();
        }

        private static object ToJava(object value)
        {
            if (value is AndroidJavaObject)
            {
                return ((AndroidJavaObject)value).JavaInstance;
            }
            if (value is object[])
            {
                return ((object[])value).Select(ToJava).ToArray();
            }
            return value;
        }

        public static T FromJava<T>(object value)
        {
            if (typeof(T) == typeof(AndroidJavaObject))
            {
                JavaObject obj = value as JavaObject;
                return (T)(object)(obj == null ? null : new AndroidJavaObject(obj.Class, obj));
            }
            if (typeof(T) == typeof(AndroidJavaObject[]))
            {
                return (T)(object)((object[])value).Select(FromJava<AndroidJavaObject>).ToArray();
            }
            if (value == null)
            {
                return default(T);
            }
            if (value is T)
            {
                return (T)value;
            }
            throw new AndroidJavaException("java.lang.ClassCastException: " + value.GetType().Name + " cannot be cast to " + typeof(T).Name);
        }

        private static Exception NotModelled(string className, string member)
        {
            return new AndroidJavaException("java.lang.NoSuchMethodError: no member '" + member + "' in class " + className);
        }

        public static JavaObject New(string className, object[] args)
        {
            switch (className)
            {
                case "android.content.Intent":
                    var intent = new JavaObject(className);
                    intent.State = new List<KeyValuePair<string, object>>();
                    return intent;
                case "dalvik.system.DexClassLoader":
                    // The constructor's arguments are ignored, so no dex file is opened or read,
                    // unlike Android's DexClassLoader.
                    return new JavaObject(className);
                default:
                    throw NotModelled(className, "<init>");
            }
        }

        public static object GetStatic(string className, string field)
        {
            RequireClass(className);
            switch (className + "." + field)
            {
                case "com.unity3d.player.UnityPlayer.currentActivity": return Activity;
                // These are fixed answers, while a real device reports its own manufacturer and
                // model.
                case "android.os.Build.MANUFACTURER": return "unknown";
                case "android.os.Build.MODEL": return "Android device";
                case "android.content.Intent.ACTION_SEND": return "android.intent.action.SEND";
                case "android.content.Intent.EXTRA_STREAM": return "android.intent.extra.STREAM";
                case "android.content.Intent.EXTRA_TEXT": return "android.intent.extra.TEXT";
                case "android.content.Intent.EXTRA_SUBJECT": return "android.intent.extra.SUBJECT";
                default: throw new AndroidJavaException("java.lang.NoSuchFieldError: no static field '" + field + "' in class " + className);
            }
        }

        public static object InvokeStatic(string className, string method, object[] args)
        {
            RequireClass(className);
            switch (className + "." + method)
            {
                case "android.net.Uri.parse":
                    var uri = new JavaObject(className);
                    uri.State = args[0];
                    return uri;
                default:
                    throw NotModelled(className, method);
            }
        }

        public static object Invoke(JavaObject self, string method, object[] args)
        {
            switch (self.Class + "." + method)
            {
                case "com.unity3d.player.UnityPlayerActivity.getPackageName":
                    // This is a fixed name whatever the app is, unlike getPackageName on a device,
                    // which gives the installed app's package.
                    return PackageName;
                case "com.unity3d.player.UnityPlayerActivity.getCacheDir":
                    var dir = new JavaObject("java.io.File");
                    dir.State = Application.temporaryCachePath;
                    return dir;
                case "com.unity3d.player.UnityPlayerActivity.getClassLoader":
                    return new JavaObject("dalvik.system.PathClassLoader");
                case "com.unity3d.player.UnityPlayerActivity.startActivity":
                    // This only prints the intent, so no activity starts and nothing is shared,
                    // unlike Android, which launches the activity the intent resolves to.
                    Console.WriteLine("[Android] startActivity " + DescribeIntent((JavaObject)args[0]));
                    return null;
                case "java.io.File.getPath":
                    return self.State;
                case "dalvik.system.DexClassLoader.findClass":
                    // A Class comes back for any name with no check that it exists, while
                    // Android's findClass throws ClassNotFoundException for a class the dex lacks.
                    var cls = new JavaObject("java.lang.Class");
                    cls.State = args[0];
                    return cls;
                case "java.lang.Class.getConstructors":
                    if ((string)self.State != ServiceBinderClass)
                    {
                        throw NotModelled((string)self.State, method);
                    }
                    // ServiceBinder's one public constructor, ServiceBinder(Context).
                    var constructor = new JavaObject("java.lang.reflect.Constructor");
                    constructor.State = ServiceBinderClass;
                    return new object[] { constructor };
                case "java.lang.reflect.Constructor.newInstance":
                    var binder = new JavaObject(ServiceBinderClass);
                    binder.Fields["_arg0"] = 0;
                    binder.Fields["_arg1"] = null;
                    binder.Fields["_arg2"] = null;
                    return binder;
                case ServiceBinderClass + ".create":
                    // Google Play's licence server refuses every check: NOT_LICENSED, with no
                    // signed data and no signature.
                    Console.WriteLine("[Android] licence check for " + PackageName + " (nonce " + args[0] + "): NOT_LICENSED");
                    // The fields are filled and the callback runs at once, inside create and on
                    // the caller's thread, while a real licence check answers later, once the Play
                    // service replies.
                    self.Fields["_arg0"] = NOT_LICENSED;
                    self.Fields["_arg1"] = null;
                    self.Fields["_arg2"] = null;
                    ((AndroidJavaRunnable)args[1])();
                    return null;
                case "android.content.Intent.setAction":
                    self.Fields["mAction"] = args[0];
                    return self;
                case "android.content.Intent.setType":
                    self.Fields["mType"] = args[0];
                    return self;
                case "android.content.Intent.putExtra":
                    ((List<KeyValuePair<string, object>>)self.State).Add(new KeyValuePair<string, object>((string)args[0], args[1]));
                    return self;
                default:
                    throw NotModelled(self.Class, method);
            }
        }

        private static string DescribeIntent(JavaObject intent)
        {
            object action, type;
            intent.Fields.TryGetValue("mAction", out action);
            intent.Fields.TryGetValue("mType", out type);
            var extras = (List<KeyValuePair<string, object>>)intent.State;
            return "Intent { act=" + action + " typ=" + type + " extras={"
                + string.Join(", ", extras.Select(e => e.Key + "=" + e.Value)) + "} }";
        }
    }
}
