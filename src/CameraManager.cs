/*
 * Switches and tunes Cinemachine virtual cameras for the player. SetCameraTarget must run first:
 * it points each camera at its target and keeps the transforms that WarpCameras passes on later.
 * UpdateCameras takes the running state and a 0–1 speed. It picks the speed or normal camera,
 * eases the speed camera's lens and height toward speed-based targets, and drives the speed
 * particles. SetAimCamera and SetOverrideCamera set a shared flag that makes UpdateCameras return
 * early, so the chosen camera stays active until they are called again with false.
 */
using Cinemachine;
using UnityEngine;

public class CameraManager : MonoBehaviour
{
    [Header("Virtual Cameras")]
    public CinemachineVirtualCamera normalCamera;
    public CinemachineVirtualCamera speedCamera;
    public CinemachineVirtualCamera aimCamera;

    [Header("Camera Direction")]
    public Transform cameraDirection;

    [Header("Speed FX")]
    public ParticleSystem speedParticles;
    [Space]
    public float minEmission;
    public float maxEmission = 100f;
    [Space]
    public float minSpeed = 20f;
    public float maxSpeed = 100f;

    /// <summary>
    /// Set by SetCameraTarget for WarpCameras, and null until then.
    /// </summary>
    Transform _playerTransform;
    Transform _speedTransform;

    /// <summary>
    /// While true, UpdateCameras does nothing, so it cannot switch away from the aim or override
    /// camera.
    /// </summary>
    bool _overrideCamera;
    CinemachineVirtualCamera overrideCamera;

    public void SetCameraTarget(Transform pNormalTarget, Transform pSpeedTarget)
    {
        _playerTransform = pNormalTarget;
        _speedTransform = pSpeedTarget;

        normalCamera.m_Follow = pNormalTarget;
        normalCamera.m_LookAt = pNormalTarget;

        speedCamera.m_Follow = pSpeedTarget;
        speedCamera.m_LookAt = pSpeedTarget;

        aimCamera.m_Follow = pNormalTarget;
        aimCamera.m_LookAt = pNormalTarget;
    }

    public void UpdateCameras(bool pIsRunning, float pSpeedNormalized)
    {
        //Normal camera override
        if (_overrideCamera)
            return;

        //Camera switch
        speedCamera.gameObject.SetActive(pIsRunning);
        normalCamera.gameObject.SetActive(!pIsRunning);

        //Lens
        speedCamera.m_Lens.FieldOfView = Mathf.Lerp(speedCamera.m_Lens.FieldOfView, Mathf.Lerp(40, 80, pSpeedNormalized), Time.deltaTime * 2);

        //Virtual camera height
        CinemachineTransposer transposer = speedCamera.GetCinemachineComponent<CinemachineTransposer>();
        // Eases the follow height the same way, from 3 at rest down to 2 at full speed.
        transposer.m_FollowOffset.y = Mathf.Lerp(transposer.m_FollowOffset.y, Mathf.Lerp(3, 2, pSpeedNormalized), Time.deltaTime * 2);

        //Lens shift
        speedCamera.m_Lens.LensShift = new Vector2(0, Mathf.Lerp(0, 0.1f, pSpeedNormalized));

        //Speed FX
        ManageSpeedParticles(pSpeedNormalized);
    }

    public void WarpCameras(Vector3 pDeltaPosition)
    {
        normalCamera.OnTargetObjectWarped(_playerTransform, pDeltaPosition);
        speedCamera.OnTargetObjectWarped(_speedTransform, pDeltaPosition);
        aimCamera.OnTargetObjectWarped(_playerTransform, pDeltaPosition);
    }

    /// <summary>
    /// Runs after UpdateCameras has set the speed camera's active state, so the particles play only
    /// while running.
    /// </summary>
    void ManageSpeedParticles(float pSpeedNormalized)
    {
        //Manage particles
        if (speedCamera.gameObject.activeSelf)
        {
            if (!speedParticles.isPlaying)
                speedParticles.Play();
        }
        else
        {
            if (speedParticles.isPlaying)
                speedParticles.Stop();
        }

        //Normalized by speed
        var main = speedParticles.main;
        // With the default field values, pSpeedNormalized 0.5 gives a start speed of 60 and an
        // emission rate of 50.
        main.startSpeed = Mathf.Lerp(minSpeed, maxSpeed, pSpeedNormalized);

        var emission = speedParticles.emission;
        emission.rateOverTime = Mathf.Lerp(minEmission, maxEmission, pSpeedNormalized);
    }

    /// <summary>
    /// Leaves the override flag alone, so the next UpdateCameras call resets these cameras from its
    /// running argument.
    /// </summary>
    public void SetSpeedCamera()
    {
        speedCamera.gameObject.SetActive(true);
        normalCamera.gameObject.SetActive(false);
    }

    public void SetNormalCamera()
    {
        speedCamera.gameObject.SetActive(false);
        normalCamera.gameObject.SetActive(true);
    }

    /// <summary>
    /// Passing false turns both the normal and speed cameras on. The next UpdateCameras call keeps
    /// only one of them and restarts the particles if the player is running.
    /// </summary>
    public void SetAimCamera(bool pOverride)
    {
        _overrideCamera = pOverride;

        speedCamera.gameObject.SetActive(!pOverride);
        normalCamera.gameObject.SetActive(!pOverride);

        //Manage speed FX
        if (pOverride)
        {
            if (speedParticles.isPlaying)
                speedParticles.Stop();
        }

        //Enable aim camera
        aimCamera.gameObject.SetActive(pOverride);
    }

    public void SetOverrideCamera(bool pOverride, CinemachineVirtualCamera pVirtualCamera = null)
    {
        _overrideCamera = pOverride;

        speedCamera.gameObject.SetActive(!pOverride);
        normalCamera.gameObject.SetActive(!pOverride);

        if (pVirtualCamera != null)
            pVirtualCamera.gameObject.SetActive(pOverride);
    }
}
