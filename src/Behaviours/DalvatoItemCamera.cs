/*
 * Registers each item camera with the shared manager on Start, first adding a manager to the "Pun
 * Manager" object if none exists, then names the camera by the list count after adding, so the
 * first camera becomes "Item Camera 1".
 */
using TMPro;
using UnityEngine;

namespace BelviTor.Behaviours
{
    public class DalvatoItemCamera : MonoBehaviour
    {
        [SerializeField] public Transform viewPoint;
        public string nameCamera;
        private void Start()
        {
            if (DalvatoCameraManager.current == null)
            {
                GameObject.Find("Pun Manager").AddComponent<DalvatoCameraManager>();
            }
            SubscribeToCameraList();

            nameCamera = "Item Camera " + DalvatoCameraManager.current.externalCameraItems.Count;
        }
        private void SubscribeToCameraList()
        {
            if (DalvatoCameraManager.current != null)
            {
                DalvatoCameraManager.current.externalCameraItems.Add(this);
            }
        }
    }
}
