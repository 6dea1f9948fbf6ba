/*
 * The scene table the Unity player would read from its build: for each scene name, the root objects
 * and their components (no layout, no art; serialized fields get blank placeholders as the scene
 * wakes). The first entry is build index 0, the boot scene.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public static class SceneTable
    {
        public static void Register()
        {
            UnityPlayer.RegisterScene("Boot",
                new SceneRoot("Engine", typeof(Engine), typeof(AndroidCustomNotificationsManager), typeof(AudioSource)),
                new SceneRoot("Main Camera", typeof(Camera), typeof(PixelPerfectCamera)),
                new SceneRoot("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule)),
                new SceneRoot("CanvasLoading", typeof(Canvas), typeof(CanvasLoading)));
            UnityPlayer.RegisterScene("#InterfaceComputer",
                new SceneRoot("CanvasInterface", typeof(Canvas), typeof(CanvasScaler), typeof(CanvasInterface)));
            UnityPlayer.RegisterScene("#AtmosphereMapLayer",
                new SceneRoot("AtmosphereBox", typeof(AtmosphereBox)));
            UnityPlayer.RegisterScene("#Reload", new SceneRoot("ReloadScene", typeof(ReloadScene)));
            UnityPlayer.RegisterScene("#OldVersion");
            UnityPlayer.RegisterScene("#KickScene", new SceneRoot("PanelKickMessage", typeof(Canvas), typeof(PanelKickMessage)));
        }
    }
}
