// Stands in for the engine's hand-over of UnitySendMessage to native plugins (here libauthclient.so).
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static unsafe class NativePlugins
    {
        static readonly string[] Plugins = { "authclient" };
        static bool loaded;

        [ModuleInitializer]
        internal static void Init() => Load();

        /// <summary>Finds each plugin next to the assemblies and gives it UnitySendMessage. Runs once.</summary>
        public static void Load()
        {
            if (loaded) return;
            loaded = true;
            foreach (var name in Plugins)
            {
                if (!NativeLibrary.TryLoad(name, typeof(NativePlugins).Assembly, null, out var handle)
                    && !NativeLibrary.TryLoad(Path.Combine(AppContext.BaseDirectory, "lib" + name + ".so"), out handle))
                    continue;
                if (NativeLibrary.TryGetExport(handle, "UnityPluginSetSendMessage", out var setter))
                    ((delegate* unmanaged[Cdecl]<delegate* unmanaged[Cdecl]<byte*, byte*, byte*, void>, void>)setter)(&UnitySendMessage);
                // The plugin's saved account belongs to the app's data folder: a reset onto another folder is a fresh install.
                string dataPath = Engine.PersistentDataPath;
                if (NativeLibrary.TryGetExport(handle, name + "_ClearSaveData", out var clear))
                    Engine.Resetting += () =>
                    {
                        if (Engine.PersistentDataPath == dataPath) return;
                        dataPath = Engine.PersistentDataPath;
                        ((delegate* unmanaged[Cdecl]<void>)clear)();
                    };
            }
        }

        /// <summary>Delivers a plugin's message to the named GameObject's method, on the calling (main) thread.</summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        static void UnitySendMessage(byte* objectName, byte* methodName, byte* message)
        {
            try
            {
                string name = Marshal.PtrToStringUTF8((IntPtr)objectName);
                var target = GameObject.Find(name);
                if (target != null)
                    target.SendMessage(Marshal.PtrToStringUTF8((IntPtr)methodName), Marshal.PtrToStringUTF8((IntPtr)message));
                else
                    Debug.LogWarning("UnitySendMessage: object " + name + " not found");
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
