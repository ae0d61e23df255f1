/*
 * Keeps one shared list of item cameras, reached through the static current, which Awake points at
 * the newest instance and gives an empty list; item cameras add themselves and monitors index into
 * the list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BelviTor.Behaviours
{
    public class DalvatoCameraManager : MonoBehaviour
    {
        public static DalvatoCameraManager current;

        public List<DalvatoItemCamera> externalCameraItems;

        private void Awake()
        {
            current = this;
            externalCameraItems = new List<DalvatoItemCamera>();
        }

        public void AddElement(DalvatoItemCamera item)
        {
            externalCameraItems.Add(item);
        }
        public DalvatoItemCamera GetElement(int index)
        {
            return externalCameraItems[index];
        }
        public void RemoveElement(DalvatoItemCamera item)
        {
            externalCameraItems.Remove(item);
        }
    }
}
