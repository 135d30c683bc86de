// Stand-in for the Unity engine's packages (UnityEngine.Rendering SortingGroup, Unity.Cinemachine CinemachineCamera): plain, no rendering.

namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get => SortingLayer.IDToName(sortingLayerID); set => sortingLayerID = SortingLayer.NameToID(value); }
        public int sortingOrder { get; set; }
    }
}

namespace Unity.Cinemachine
{
    using UnityEngine;

    /// <summary>Each LateUpdate the main camera moves onto Follow (x and y; its z stays).</summary>
    public class CinemachineCamera : MonoBehaviour
    {
        public Transform Follow;

        void LateUpdate()
        {
            var cam = Camera.main;
            if (cam == null || Follow == null) return;
            var p = Follow.position;
            cam.transform.position = new Vector3(p.x, p.y, cam.transform.position.z);
        }
    }
}
