/*
 * Loads as a BepInEx plugin: Awake records the first instance as the static current, creates a log
 * source, detaches and hides its game object, binds the camera settings and applies the Harmony
 * patches. The monitor reads the field of view, the near clipping plane and the combined player
 * offset through current.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace BelviTor
{
    [BepInPlugin(modGUID, modName, modVersion)]
    public class DalvatoPatcher : BaseUnityPlugin
    {
        private const string modGUID = "DalvatoCCTV";
        private const string modName = "CCTV_Stalk_Ur_Friends";
        private const string modVersion = "1.0.0.0";

        public ConfigEntry<Vector3> _CameraPlayerLocalPositionOverview;
        public ConfigEntry<float> _CameraPlayerLocalPositionX;
        public ConfigEntry<float> _CameraPlayerLocalPositionY;
        public ConfigEntry<float> _CameraPlayerLocalPositionZ;
        public Vector3 _CameraPlayerLocalPosition;

        public ConfigEntry<float> _CameraPlayerClippingPlaneNear;
        public ConfigEntry<float> _CameraFOV;

        internal Harmony harmony = new Harmony(modGUID);

        internal static DalvatoPatcher current;
        internal ManualLogSource log;

        private void Awake()
        {
            if (current == null)
            {
                // Only the first instance becomes current; later ones still bind config and patch.
                current = this;
            }
            log = BepInEx.Logging.Logger.CreateLogSource(modGUID);

            // Unparented and flagged HideAndDontSave, so the plugin's object is hidden in the
            // hierarchy and not saved with a scene.
            base.gameObject.transform.parent = null;
            base.gameObject.hideFlags = HideFlags.HideAndDontSave;

            // Each Bind reads the value stored under its section and key in the plugin's config
            // file, writing the default there if the key is absent.
            this._CameraPlayerLocalPositionOverview = base.Config.Bind<Vector3>(
                "PlayerLocalCameraPosition", 
                "CameraPlayerLocalPosition", 
                new Vector3(0, 0, 0.3f), 
                "Local Camera Offset, when switched to a Player. Position (0,0,0) is in the middle of the Head. So there is a offset needed, to not render the head itselfs (eg. The Eyes or cosmetics).");
            // A range of -1 to 1 keeps each axis of the player offset within one unit of the
            // player's camera.
            this._CameraPlayerLocalPositionX = base.Config.Bind<float>(
                "PlayerLocalCameraPosition", 
                "CameraPlayerLocalPositionX", 
                0, 
                new ConfigDescription("Vector X", new AcceptableValueRange<float>(-1, 1)));
            this._CameraPlayerLocalPositionY = base.Config.Bind<float>(
                "PlayerLocalCameraPosition", 
                "CameraPlayerLocalPositionY", 
                0, 
                new ConfigDescription("Vector Y", new AcceptableValueRange<float>(-1, 1)));
            this._CameraPlayerLocalPositionZ = base.Config.Bind<float>(
                "PlayerLocalCameraPosition", 
                "CameraPlayerLocalPositionZ", 
                0.3f, 
                new ConfigDescription("Vector Z", new AcceptableValueRange<float>(-1, 1)));
            // Combined only here from the three axis entries, so later edits to them do not reach
            // it until Awake runs again; the defaults give (0, 0, 0.3).
            this._CameraPlayerLocalPosition = new Vector3(this._CameraPlayerLocalPositionX.Value, this._CameraPlayerLocalPositionY.Value, this._CameraPlayerLocalPositionZ.Value);
                
            // Limited to 0.01 to 1, and applied by the monitor each time it switches to a player's
            // camera.
            this._CameraPlayerClippingPlaneNear = base.Config.Bind<float>(
                "PlayerLocalCamera", 
                "CameraPlayerClippingPlaneNear", 
                0.01f, 
                new ConfigDescription("The distance from the Camera where rendering starts. Higher Value means u can look throw walls.", new AcceptableValueRange<float>(0.01f, 1)));
            // Limited to 30 to 150 degrees, and read once in each monitor's Start.
            this._CameraFOV = base.Config.Bind<float>(
                "LocalCamera", 
                "CameraFOV", 
                90, 
                new ConfigDescription("Camera FOV", new AcceptableValueRange<float>(30,150)));

            Patch();
            
            log.LogInfo("Krildig geladen :3 You can stalk ur friends now!");
        }

        internal void Patch()
        {
            // The field initializer already creates an instance, so this builds one from the
            // plugin GUID only if the field was cleared.
            if (harmony == null)
            {
                harmony = new Harmony(base.Info.Metadata.GUID);
            }

            // PatchAll applies the Harmony patch classes declared in this assembly.
            harmony.PatchAll();
        }

        public void WriteLog(string message)
        {
            log.LogInfo(message);
        }
    }
}
