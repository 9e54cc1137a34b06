// Stands in for the engine's raw JNI bridge (AndroidJNI, AndroidJNIHelper, jvalue): handles into a table, static calls routed to the Java stand-ins.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UnityEngine
{
#pragma warning disable CS8981 // the engine's own name
    [StructLayout(LayoutKind.Explicit)]
    public struct jvalue
    {
        [FieldOffset(0)] public bool z;
        [FieldOffset(0)] public sbyte b;
        [FieldOffset(0)] public char c;
        [FieldOffset(0)] public short s;
        [FieldOffset(0)] public int i;
        [FieldOffset(0)] public long j;
        [FieldOffset(0)] public float f;
        [FieldOffset(0)] public double d;
        [FieldOffset(0)] public IntPtr l;
    }
#pragma warning restore CS8981

    public static class AndroidJNI
    {
        sealed class JClass { public string Name; }
        sealed class JMethod { public string Class, Name, Signature; }

        static readonly Dictionary<long, object> refs = new Dictionary<long, object>();
        static long nextRef = 1;

        internal static IntPtr NewObjectRef(object target)
        {
            lock (refs)
            {
                refs[nextRef] = target;
                return new IntPtr(nextRef++);
            }
        }

        internal static object Deref(IntPtr handle)
        {
            lock (refs)
                return refs.TryGetValue(handle.ToInt64(), out var o) ? o : null;
        }

        /// <summary>
        /// Any name yields a class handle here, unlike JNI, which gives zero and a pending
        /// NoClassDefFoundError for a class that does not exist.
        /// </summary>
        public static IntPtr FindClass(string name) => NewObjectRef(new JClass { Name = name.Replace('.', '/') });
        public static IntPtr NewLocalRef(IntPtr obj) => obj == IntPtr.Zero ? IntPtr.Zero : NewObjectRef(Deref(obj));

        public static void DeleteLocalRef(IntPtr obj)
        {
            lock (refs) refs.Remove(obj.ToInt64());
        }

        public static IntPtr NewStringUTF(string bytes) => bytes == null ? IntPtr.Zero : NewObjectRef(bytes);

        /// <summary>
        /// Any method name and signature yields an ID, where JNI gives zero with NoSuchMethodError
        /// pending for a method the class lacks.
        /// </summary>
        public static IntPtr GetStaticMethodID(IntPtr clazz, string name, string sig)
        {
            var cls = Deref(clazz) as JClass ?? throw new ArgumentException("not a class reference");
            return NewObjectRef(new JMethod { Class = cls.Name, Name = name, Signature = sig });
        }

        public static void CallStaticVoidMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) => CallStatic(methodID, args);
        public static bool CallStaticBooleanMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) => CallStatic(methodID, args) is bool b && b;
        public static string CallStaticStringMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) => CallStatic(methodID, args) as string;

        public static IntPtr CallStaticObjectMethod(IntPtr clazz, IntPtr methodID, jvalue[] args)
        {
            var result = CallStatic(methodID, args);
            return result == null ? IntPtr.Zero : NewObjectRef(result);
        }

        /// <summary>No Java exception is ever pending.</summary>
        public static IntPtr ExceptionOccurred() => IntPtr.Zero;
        public static void ExceptionDescribe() { }

        /// <summary>Reads the arguments by the method's descriptor and hands the call to the Java class's stand-in.</summary>
        static object CallStatic(IntPtr methodID, jvalue[] args)
        {
            var method = Deref(methodID) as JMethod ?? throw new ArgumentException("not a method ID");
            string sig = method.Signature;
            var values = new List<object>();
            for (int p = 1, n = 0; sig[p] != ')'; n++)
            {
                if (n >= args.Length)
                    throw new ArgumentException("too few arguments for " + method.Name + sig);
                char kind = sig[p];
                switch (kind)
                {
                    case 'Z': values.Add(args[n].z); break;
                    case 'I': values.Add(args[n].i); break;
                    case 'J': values.Add(args[n].j); break;
                    case 'F': values.Add(args[n].f); break;
                    case 'D': values.Add(args[n].d); break;
                    default: values.Add(Deref(args[n].l)); break;
                }
                while (sig[p] == '[') p++;
                p = sig[p] == 'L' ? sig.IndexOf(';', p) + 1 : p + 1;
            }
            return AndroidAdMediator.Call(method.Class, method.Name, values.ToArray());
        }
    }

    public static class AndroidJNIHelper
    {
        /// <summary>
        /// The stored object is only cast to T, where Unity copies the Java array's elements into a
        /// new managed array.
        /// </summary>
        public static T ConvertFromJNIArray<T>(IntPtr array) => (T)AndroidJNI.Deref(array);
    }
}
