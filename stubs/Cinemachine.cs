// Stand-in for the camera package (Cinemachine): virtual cameras with their lens and follow offset.
// Nothing is drawn; the live camera is the active one that went live last.
using UnityEngine;

namespace Cinemachine
{
    public struct LensSettings
    {
        public float FieldOfView;
        public Vector2 LensShift;
    }

    public class CinemachineComponentBase : MonoBehaviour
    {
    }

    public class CinemachineTransposer : CinemachineComponentBase
    {
        public Vector3 m_FollowOffset;
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        static int _activations;

        public Transform m_Follow;
        public Transform m_LookAt;
        public LensSettings m_Lens;
        int _activation;

        // Host-facing: the camera that the screen shows
        public static CinemachineVirtualCamera Live
        {
            get
            {
                CinemachineVirtualCamera vLive = null;
                foreach (CinemachineVirtualCamera vCamera in FindObjectsOfType<CinemachineVirtualCamera>())
                    if (vCamera.enabled && (vLive == null || vCamera._activation > vLive._activation))
                        vLive = vCamera;
                return vLive;
            }
        }

        void OnEnable()
        {
            _activation = ++_activations;
        }

        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponent<T>();

        // Moves the camera with its follow target when that target is teleported
        public void OnTargetObjectWarped(Transform pTarget, Vector3 pDelta)
        {
            if (m_Follow == pTarget)
                transform.position += pDelta;
        }
    }
}
