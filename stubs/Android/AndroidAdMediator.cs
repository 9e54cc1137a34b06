// Stands in for the Java ad mediator (com/rentalia/ads/SOLVEDEX*) behind the JNI calls: placements load at once, a shown ad reports shown then dismissed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class AndroidAdMediator
    {
        const string Network = "standin";

        /// <summary>The GameObject the Java side sends its callbacks to (UnitySendMessage).</summary>
        const string CallbackObjectName = "UnityAdManager";

        /// <summary>True once mediation data has been answered, until it is cleared.</summary>
        static bool MediationReady;

        /// <summary>The params string of each mediation data request, in order.</summary>
        public static readonly List<string> MediationRequests = new List<string>();

        /// <summary>Placements shown so far, in order.</summary>
        public static readonly List<string> ShownPlacements = new List<string>();

        public static void Reset()
        {
            MediationReady = false;
            ShownPlacements.Clear();
            MediationRequests.Clear();
        }

        /// <summary>A static call on one of the Java classes; unknown calls do nothing and return null.</summary>
        internal static object Call(string javaClass, string method, object[] args)
        {
            string placement = args.Length > 0 ? args[0] as string : null;
            switch (javaClass + "." + method)
            {
                case "com/rentalia/ads/SOLVEDEXMediator.getMediationData":
                    MediationRequests.Add(args[1] as string);
                    StandInLater.Run(() =>
                    {
                        MediationReady = true;
                        Send("mediationSucceeded", "");
                    });
                    return null;
                case "com/rentalia/ads/SOLVEDEXMediator.clearMediationData":
                    MediationReady = false;
                    return null;
                case "com/rentalia/ads/SOLVEDEXMediator.hasPlacement":
                case "com/rentalia/ads/SOLVEDEXMediator.isPlacementLoaded":
                    return MediationReady;
                case "com/rentalia/ads/SOLVEDEXMediator.loadPlacement":
                    StandInLater.Run(() => Send(MediationReady ? "adDidLoad" : "adDidFailLoad", placement + "&" + Network + "&load"));
                    return null;
                case "com/rentalia/ads/SOLVEDEXMediator.showPlacement":
                    StandInLater.Run(() =>
                    {
                        if (!MediationReady)
                        {
                            Send("adDidFailShow", placement + "&" + Network + "&show");
                            return;
                        }
                        ShownPlacements.Add(placement);
                        Send("adDidShow", placement + "&" + Network + "&show");
                        StandInLater.Run(() => Send("adDidDismiss", placement + "&" + Network + "&dismiss"));
                    });
                    return null;
                case "com/rentalia/ads/SOLVEDEXMediator.getTapjoyPoints":
                    StandInLater.Run(() => Send("sendTapjoyPoints", "0"));
                    return null;
                case "com/rentalia/ads/SOLVEDEXMediator.getNativePlacementJson":
                    return "{}";
                case "com/rentalia/ads/SOLVEDEXNewsFlash.loadNewsFlash":
                    StandInLater.Run(() => Send("newsFlashJsonDataDownloaded", placement));
                    return null;
            }
            return null;
        }

        /// <summary>Delivers a callback the way UnitySendMessage does: by object name and method name.</summary>
        static void Send(string method, string message)
        {
            var target = GameObject.Find(CallbackObjectName)
                ?? Object.FindObjectsOfType<MonoBehaviour>().FirstOrDefault(m => m.GetType().Name == CallbackObjectName)?.gameObject;
            if (target == null)
                Debug.LogWarning("UnitySendMessage: object " + CallbackObjectName + " not found");
            else
                target.SendMessage(method, message);
        }
    }
}
