// The scenes' contents: what each scene and each Resources.Load path holds, as the engine stand-in builds them.
using UnityEngine;

namespace Start
{
    public static class Scenes
    {
        public const string First = "Loader";

        public static void Register()
        {
            FrameLoop.Scenes["Loader"] = Loader;
            FrameLoop.Scenes["Lobby"] = Lobby;
        }

        /// <summary>Adds a root object holding the given components (in that order).</summary>
        public static GameObject Add(string name, params System.Type[] components)
        {
            var go = new GameObject(name);
            foreach (var c in components)
                go.AddComponent(c);
            return go;
        }

        static void Loader()
        {
            Add("Loader", typeof(DontDestroyOnLoad), typeof(global::Loader));
            Add("Managers", typeof(DontDestroyOnLoad), typeof(NetworkRequestManager), typeof(global::Managers),
                typeof(NG.MatchMaker), typeof(NG.GameServer), typeof(SpriteManager), typeof(StaminaManager), typeof(LiveEventManager),
                typeof(EventManager), typeof(CompanyChestManager), typeof(SupportManager), typeof(WeaponModule.WeaponManager));
            Add("ProfileManager", typeof(ProfileManager));
            Add("TutorialManager", typeof(TutorialManager));
            Add("PurchaseManager", typeof(PurchaseManager));
            Add("NotificationManager", typeof(NotificationManager));
            Add("SocialManager", typeof(SocialManager));
            Add("AudioManager", typeof(DontDestroyOnLoad), typeof(AudioManager));
        }

        static void Lobby()
        {
            Add("NetworkManager", typeof(NGNetworkManager));
            Add("GUIManager", typeof(GUIManager));
        }
    }
}
