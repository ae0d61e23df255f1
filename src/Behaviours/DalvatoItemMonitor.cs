/*
 * Drives a handheld monitor whose camera cycles through views each time the item is toggled: slot
 * 0 is the ship's CCTV camera, the next slots are the players in name order, and the rest are
 * registered item cameras. Start launches a loader coroutine that waits for the ship camera,
 * counts and sorts the players, then starts a polling loop; Update acts only once that loader has
 * built the player list. The camera is moved by reparenting it under its target, and the poll
 * switches to a death head, back to a player, or to a no-signal material as targets change.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace BelviTor.Behaviours
{
    public class DalvatoItemMonitor : MonoBehaviour
    {
        /// <summary>
        /// Shown after the "Cam N: " prefix whenever a view has no name or there is no signal.
        /// </summary>
        private string defaultTextCamName = "Error :c";

        [SerializeField] private Camera cameraItem;
        private Transform cameraTransform;

        [SerializeField] private Material materialRenderTexture;
        [SerializeField] private Material materialNoSignal;
        [SerializeField] private MeshRenderer screenRenderer;

        [SerializeField] private TMP_Text textCamName;

        private ItemToggle itemToggle;
        /// <summary>
        /// Compared with the toggle each frame, so any change, on or off, counts as one press.
        /// </summary>
        private bool prevToggleState;

        private Transform transformShipCam;

        /// <summary>
        /// Current view slot: 0 is the ship camera, 1 to maxPlayer are players, and higher values
        /// select an external camera at index - 1 - maxPlayer.
        /// </summary>
        private int index = 0;
        /// <summary>
        /// Stays null until the loader coroutine finishes, which keeps Update idle.
        /// </summary>
        private List<CCTVPlayer> listPlayerSorted;
        private DalvatoItemCamera activeCamera = null;
        /// <summary>
        /// Set by MoveCam and cleared at each switch, so Update can tell whether any move happened.
        /// </summary>
        private bool moveCameraSucces = false;
        private bool noSignal = false;
        /// <summary>
        /// Reset to true on every successful switch, so if the chosen player is dead the next poll
        /// moves the camera to the head.
        /// </summary>
        private bool playerAlive = true;

        /// <summary>
        /// Set only by the loader, so players joining or leaving later do not change the cycle
        /// length.
        /// </summary>
        private int maxPlayer = 1;

        /// <summary>
        /// Pairs a player's name with the camera and avatar a monitor can follow; the death head
        /// stays null when none matched at sort time.
        /// </summary>
        [System.Serializable]
        public class CCTVPlayer
        {
            public string name;
            public Transform localCameraTransform;
            public PlayerAvatar playerAvatar;
            public Transform localDeathHeadTransform = null;

            public CCTVPlayer(string name, Transform localCameraTransform, PlayerAvatar playerAvatar)
            {
                this.name = name;
                this.localCameraTransform = localCameraTransform;
                this.playerAvatar = playerAvatar;
            }
            public void SetDeadHead(Transform localDeathHeadTransform)
            {
                this.localDeathHeadTransform = localDeathHeadTransform;
            }
        }

        /// <summary>
        /// The field of view is read from config only here; the loader is started last, after the
        /// label already shows the default text.
        /// </summary>
        void Start()
        {
            cameraTransform = cameraItem.transform;
            cameraItem.fieldOfView = DalvatoPatcher.current._CameraFOV.Value;
            itemToggle = base.gameObject.GetComponent<ItemToggle>();

            SetCamName(defaultTextCamName);

            StartCoroutine(WaitAndLoadLogic());
        }
        /// <summary>
        /// Builds listPlayerSorted by sorting the player names, then for each name scanning the
        /// player list for the avatar with that name; players "Zed" and "Amy" give Amy slot 1 and
        /// Zed slot 2. For each match it searches every loaded PlayerDeathHead, inactive ones
        /// included, and keeps the head whose avatar is that player.
        /// </summary>
        private void SortPlayerAvatars()
        {
            List<string> playerNames = new List<string>();
            listPlayerSorted = new List<CCTVPlayer>();

            foreach (PlayerAvatar playerAvatar in GameDirector.instance.PlayerList)
            {
                playerNames.Add(SemiFunc.PlayerGetName(playerAvatar));
            }

            playerNames.Sort();

            foreach (string name in playerNames)
            {
                for (int i = 0; i < playerNames.Count; i++)
                {
                    if (name == SemiFunc.PlayerGetName(GameDirector.instance.PlayerList[i]))
                    {
                        listPlayerSorted.Add(new CCTVPlayer(name, GameDirector.instance.PlayerList[i].localCamera.transform, GameDirector.instance.PlayerList[i]));

                        PlayerDeathHead[] foundObjects = Resources.FindObjectsOfTypeAll(typeof(PlayerDeathHead)) as PlayerDeathHead[];
                        foreach (PlayerDeathHead found in foundObjects)
                        {
                            if (GameDirector.instance.PlayerList[i] == found.playerAvatar)
                            {
                                listPlayerSorted[listPlayerSorted.Count - 1].SetDeadHead(found.transform);
                            }
                        }
                    }
                }
            }
        }

        void Update()
        {
            // Each change of the toggle, on or off, advances the view by one, once the load logic
            // has built the player list.
            if (listPlayerSorted != null && itemToggle.toggleState != prevToggleState)
            {
                // Cleared first, so a missing or out-of-range target ends in NoSignal below.
                moveCameraSucces = false;

                prevToggleState = itemToggle.toggleState;

                // With 3 players and 2 external cameras, slots run 0 to 5: slot 4 picks external
                // camera 0, slot 5 picks camera 1, and the next press wraps to 0.
                index = NextIndex();

                if (index == 0)
                {
                    SetShipCam();
                }
                else if (index <= maxPlayer)
                {
                    MoveCam(listPlayerSorted[index - 1].localCameraTransform, listPlayerSorted[index - 1].name, DalvatoPatcher.current._CameraPlayerClippingPlaneNear.Value);
                    // Overrides the zero offset from MoveCam with the configured offset from the
                    // player's camera.
                    cameraTransform.localPosition = DalvatoPatcher.current._CameraPlayerLocalPosition;
                }
                else
                {
                    // Taken even when destroyed, so the polling keeps showing no signal for it.
                    activeCamera = DalvatoCameraManager.current.externalCameraItems[index - 1 - maxPlayer];
                    // Unity's == treats a destroyed camera as null; that case and a camera at
                    // local height 1000 or more leave moveCameraSucces false.
                    if (activeCamera != null)
                    {
                        if (activeCamera.transform.localPosition.y < 1000)
                        {
                            MoveCam(activeCamera.viewPoint, activeCamera.nameCamera, 0.1f);
                        }
                    }
                }

                // A successful switch restores the render material and resets the flags the poll
                // checks.
                if (moveCameraSucces)
                {
                    screenRenderer.material = materialRenderTexture;
                    noSignal = false;
                    playerAlive = true;
                }
                else
                {
                    NoSignal();
                }
            }
        }
        private void SetMaxPlayer()
        {
            maxPlayer = GameDirector.instance.PlayerList.Count;
        }
        private int NextIndex()
        {
            // The modulus counts the ship slot, the players and the current number of external
            // cameras, so cameras registered later join the cycle.
            index = (index + 1) % (1 + maxPlayer + DalvatoCameraManager.current.externalCameraItems.Count);
            return index;
        }
        /// <summary>
        /// Parents the monitor camera to the target and resets its local pose.
        /// </summary>
        private void MoveCam(Transform target, string camName, float nearClipPlane)
        {
            // Parenting makes the camera follow the target with no per-frame code; the zero local
            // pose puts it at the target's origin and orientation, which callers may overwrite
            // afterwards.
            cameraTransform.SetParent(target);
            cameraTransform.localPosition = Vector3.zero;
            cameraTransform.localRotation = Quaternion.identity;
            cameraItem.nearClipPlane = nearClipPlane;

            SetCamName(camName);

            moveCameraSucces = true;
        }
        /// <summary>
        /// The label number is the slot plus one, so the ship camera reads "Cam 1"; an empty name
        /// falls back to the default text.
        /// </summary>
        private void SetCamName(string camName)
        {
            if (camName == "")
            {
                textCamName.text = "Cam " + (index + 1) + ": " + defaultTextCamName;
            }
            else
                textCamName.text = "Cam " + (index + 1) + ": " + camName;
        }

        private void NoSignal()
        {
            // Changes only the material and label; the camera keeps its current parent.
            screenRenderer.material = materialNoSignal;
            SetCamName("");
            noSignal = true;
        }
        private void SetShipCam()
        {
            // Does nothing until the loader has found the ship camera; the fixed offset and turn
            // set after MoveCam replace its zero pose.
            if (transformShipCam != null)
            {
                // Resets the slot so that calls from the loader also leave the cycle at the ship
                // camera.
                index = 0;
                MoveCam(transformShipCam, "Ship Camera", 0.6f);
                cameraTransform.localPosition = new Vector3(0.4f, -0.1f, 0f);
                cameraTransform.localRotation = new Quaternion(0f, 0.757f, 0f, 0.653f);
            }
        }

        private IEnumerator WaitAndLoadLogic()
        {
            // A fixed two-second wait comes before the first lookup, then the object is searched
            // by name once a second until found.
            yield return new WaitForSeconds(2f);

            while (transformShipCam == null)
            {
                GameObject shipCamObject = GameObject.Find("cctv camera");
                if (shipCamObject != null)
                {
                    transformShipCam = shipCamObject.transform;
                }
                yield return new WaitForSeconds(1f);
            }

            // No yield follows, so the player list, the manager created below and the first poll
            // all appear in one frame, before Update can call NextIndex, which needs a manager.
            SetShipCam();
            SetMaxPlayer();
            SortPlayerAvatars();

            if (DalvatoCameraManager.current == null)
            {
                GameObject.Find("Pun Manager").AddComponent<DalvatoCameraManager>();
            }

            StartCoroutine(CheckCameraState());
        }

        /// <summary>
        /// Runs one check, waits a quarter second and starts a fresh copy of itself, so the check
        /// repeats four times a second; at slot 0 it does nothing.
        /// </summary>
        private IEnumerator CheckCameraState()
        {
            //for external camera
            if (index > maxPlayer)
            {
                // A destroyed camera, or one above local height 1000, shows no signal; once it is
                // back in range, a camera that had no signal is reattached.
                if (activeCamera == null)
                {
                    NoSignal();
                }
                else
                {
                    if (activeCamera.transform.localPosition.y > 1000)
                    {
                        NoSignal();
                    }
                    else
                    {
                        if (noSignal)
                        {
                            screenRenderer.material = materialRenderTexture;
                            MoveCam(activeCamera.viewPoint, activeCamera.nameCamera, 0.1f);
                            noSignal = false;
                        }
                    }
                }
            }
            else
            {
                //if player and playerdead
                if (index > 0 && listPlayerSorted[index - 1].localDeathHeadTransform != null)
                {
                    //if player revive
                    if (listPlayerSorted[index -1].localDeathHeadTransform.position.y > 1000)
                    {
                        // A death head above height 1000 is read as the player being alive; the
                        // view goes back to the player only if it was last on the head, so it is
                        // not reparented on every poll.
                        if (!playerAlive)
                        {
                            MoveCam(listPlayerSorted[index-1].localCameraTransform, listPlayerSorted[index-1].name, DalvatoPatcher.current._CameraPlayerClippingPlaneNear.Value);
                            cameraTransform.localPosition = DalvatoPatcher.current._CameraPlayerLocalPosition;
                            
                            playerAlive = true;
                        }
                    }
                    else
                    {
                        if (playerAlive) 
                        {
                            // Follows the head with a 0.1 near plane, and only once per death
                            // thanks to the playerAlive flag.
                            MoveCam(listPlayerSorted[index - 1].localDeathHeadTransform, listPlayerSorted[index - 1].name, 0.1f);
                            playerAlive = false;
                        }
                    }
                }
            }

            yield return new WaitForSeconds(0.25f);

            StartCoroutine(CheckCameraState());
        }
    }
}
