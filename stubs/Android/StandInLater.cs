// Stands in for the native layers (store, ad mediator) answering on a later frame, and clears these stand-ins' state on Engine.Reset.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class StandInLater
    {
        static readonly List<(int frame, Action action)> queue = new List<(int, Action)>();

        [ModuleInitializer]
        internal static void Init()
        {
            Engine.FrameStarted += RunDue;
            Engine.Resetting += () =>
            {
                queue.Clear();
                Purchasing.PurchasingStandIn.Reset();
                AndroidAdMediator.Reset();
                AndroidJavaObject.MetaData.Clear();
                UnityCommon.Util.VFS.Reset();
                Facebook.Unity.FB.Reset();
                UnityServiceLiveTuneManager.Instance.EndExperiment();
            };
        }

        /// <summary>Runs <paramref name="action"/> at the start of a frame after the current one.</summary>
        public static void Run(Action action) => queue.Add((Time.frameCount, action));

        static void RunDue()
        {
            var due = queue.FindAll(q => q.frame < Time.frameCount);
            queue.RemoveAll(q => q.frame < Time.frameCount);
            foreach (var (_, action) in due)
            {
                try { action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
