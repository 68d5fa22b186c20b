/*
 * Drives one networked player character. The owning client reads input in Update. FixedUpdate then
 * rebuilds the motion from scratch each physics step: it clears _moveDirection and _moveRotation,
 * sums what ground, speed, torque, drift, jump and gravity add through AddVelocity and AddTorque,
 * and writes the result to the Rigidbody once. Two movement modes share these fields: car-like
 * running while accelerating or fast, and free walking steered relative to the camera. Remote
 * copies only receive a few values through serialization and RPCs, which drive their animation and
 * effects. Triggers handle rings, damage, checkpoints, bumpers, boosts and the finish.
 */
using System.Collections;
using UnityEngine;
using Photon.Pun;

public class SonicController : MonoBehaviour, IPunObservable
{
    /// <summary>
    /// Set in Awake only by the instance whose PhotonView is owned here, so on each client it is
    /// that client's own player; CmdStartAllCountdown relies on this.
    /// </summary>
    public static GameObject LocalPlayerInstance;

    private string _playerName;
    private int _playerNumber;
    private Color _playerColor;
    [HideInInspector]
    public bool isReady;
    [HideInInspector]
    public bool hasFinished;

    //Resetting
    private float _timer;
    /// <summary>
    /// True while StartingCountdown waits on the UI countdown; Update ignores input and restart
    /// buttons meanwhile, and a second countdown request is dropped.
    /// </summary>
    private bool _isInCountdown;

    /// <summary>
    /// Where Respawn puts the player; starts at the manager's spawn and moves to each checkpoint
    /// touched.
    /// </summary>
    private Vector3 _spawnPosition;
    private Quaternion _spawnRotation;

    /// <summary>
    /// Race start, kept so HardRespawn can discard checkpoint progress.
    /// </summary>
    private Vector3 _initPosition;
    private Quaternion _initRotation;

    //Managers
    private SonicManager _manager;
    private CheckpointManager _checkpointManager;
    private UIManager _uiManager;
    private CameraManager _cameraManager;

    //Visuals
    [Header("Visuals")]
    public Animator animator;

    [Space]
    public GameObject sonicNormalMesh;
    public GameObject sonicBallMesh;

    [Space]
    public Color[] colorList;
    public Renderer[] bodyParts;

    //FX
    [Header("FX")]
    public GameObject trail;
    [Space]
    public ParticleSystem driftParticles;
    public ParticleSystem groundParticles;
    
    [Space]
    public ParticleSystem aimParticles;
    public ParticleSystem attackParticles;

    //Bumper
    private Transform _bumperTransform;
    private bool _isBumpering;
    /// <summary>
    /// A bumper launch lasts this many seconds; Respawn sets _bumperEllapsed to it so a running
    /// launch ends on the next Bumpering call.
    /// </summary>
    private float _bumperDuration = 0.75f;
    private float _bumperEllapsed;

    //Rings
    private int _ringCount;
    /// <summary>
    /// While true the normal mesh is forced on, rings aren't picked up and further hits are
    /// ignored.
    /// </summary>
    private bool _isDamaged;

    //Camera
    [Header("Camera")]
    public Transform cameraTarget;

    //Ground
    [Header("Ground")]
    public float outOfGroundWaitDuration = 0.5f;
    /// <summary>
    /// Layers counted as ground by the raycasts and by CheckFloorCollision.
    /// </summary>
    public LayerMask terrainLayer;

    //Gravity
    [Header("Gravity")]
    public float groundStickForce = 10f;
    public float gravity = -15f;

    //Jump
    [Header("Jump")]
    public AnimationCurve jumpCurve;
    public float jumpMax = 200f;
    /// <summary>
    /// Scales the jump curve: 1 for a normal jump, 1.25 for the bounce off an enemy.
    /// </summary>
    private float _jumpModifier = 1f;
    private bool _hasJumped;
    /// <summary>
    /// Input to the jump curve: Jump sets it to 1 and it falls by 0.5 per second in the air, so a
    /// jump plays the curve from 1 down to 0 over two seconds; landing zeroes it.
    /// </summary>
    private float _jumpEllapsed;
    private float _jump;

    //Homing Attack
    [Header("Homing attack")]
    public float homingAttackSpeed = 2000f;
    public float aimSpeedMax = 100f;
    public float aimDuration = 2f;
    public float attackDuration = 0.5f;
    [Space]
    public float waitBeforeHomingAttack = 0.5f;
    /// <summary>
    /// Airborne seconds counted by HomingAttack, capped at waitBeforeHomingAttack; an attack can
    /// only start once it reaches that value.
    /// </summary>
    private float _homingAttackEllapsed;
    private bool _doingHomingAttack;
    /// <summary>
    /// Set when an attack starts and cleared only on landing or by an enemy bounce, so one attack
    /// per airtime.
    /// </summary>
    private bool _hasDoneHomingAttack;
    private bool _attack;
    private float _aimSpeed;
    private Quaternion _aimRotation;

    //Normal movements
    [Header("Normal Controls")]
    public float normalSpeedMax = 500f;
    private float _normalSpeedEllapsed;
    private float _normalSpeed;

    //Speed
    [Header("Speed")]
    public AnimationCurve speedCurve;
    /// <summary>
    /// Above speedMin the player keeps running without input, the ground ray follows the body's own
    /// down axis, and animation and ground particles speed up.
    /// </summary>
    public float speedMin = 500f;
    public float speedMax = 50f;
    private float _speed;
    private bool _isBraking;

    //Acceleration
    [Header("Torque")]
    public AnimationCurve torqueCurve;
    public float torqueMax = 50f;
    private float _torqueEllapsed;
    private float _torque;
    private Vector3 _torqueVector = Vector3.zero;
    /// <summary>
    /// Gravity accumulated while airborne; ManageVerticalForce zeroes it whenever the grounded
    /// branch runs.
    /// </summary>
    private float _verticalVelocity;

    //Drift
    [Header("Drift")]
    public AnimationCurve driftCurve;
    public float driftTorqueCoefficient = 1f;
    public float driftTorqueMax = 2f;
    public float driftSlideMax = 50f;
    private bool _isDrifting;
    private float _inputDrift;
    private float _driftSlideEllapsed;
    private float _driftSlide;
    private float _driftEllapsed;
    private float _drift;

    //Utilities
    private Rigidbody _rigidbody;
    private Vector3 _inputDirection;
    private Vector3 _normalMoveDirection;
    private Vector3 _rotationDirection;
    /// <summary>
    /// Per-step sums of velocity and yaw; nothing carries over between steps except through _speed
    /// and the elapsed timers.
    /// </summary>
    private Vector3 _moveDirection = Vector3.zero;
    private Vector3 _moveRotation = Vector3.zero;
    private Vector3 _lastVelocity = Vector3.zero;
    private Vector3 _groundNormal = Vector3.zero;
    private Vector3 _lastGroundNormal = Vector3.zero;
    private bool _isRunning;
    private bool _grounded;
    /// <summary>
    /// Seconds since ground was last found. Below outOfGroundWaitDuration the player still counts
    /// as grounded for jumping, orientation and walking; Jump and InitBumper set it straight to
    /// that limit to end the grace window at once.
    /// </summary>
    private float _outOfGroundTimer;
    /// <summary>
    /// When false, FixedUpdate skips both movement modes and Update reads no input; countdowns,
    /// damage, homing attacks, bumpers and results toggle it.
    /// </summary>
    private bool _hasControl;

    //Input
    private float _inputAccelerate;
    private bool _inputBrake;
    private float _inputTurn;

    //Network
    public float bestTime = -1f;

    private PhotonView _photonView;

    void Awake()
    {
        _photonView = GetComponent<PhotonView>();

        if (_photonView.IsMine)
        {
            LocalPlayerInstance = gameObject;
        }
        // Keeps the player object alive across scene loads so the same instance survives
        // LoadScene.
        DontDestroyOnLoad(gameObject);

        _rigidbody = GetComponent<Rigidbody>();
    }

    public void LoadScene(string pSceneName)
    {
        // Local speed state is cleared first so nothing carries into the new scene; only the
        // master client loads the level, so the request goes to it.
        ResetVelocity();
        _photonView.RPC("CmdLoadScene", RpcTarget.MasterClient, pSceneName);
    }

    [PunRPC]
    private void CmdLoadScene(string pSceneName)
    {
        PhotonNetwork.LoadLevel(pSceneName);
    }

    void Start()
    {
        if (_photonView.IsMine)
        {
            SetUsername();
            SetPlayerColor();
        }
    }

    //Control Management
    public void SetControl(bool pHasControl)
    {
        _hasControl = pHasControl;
    }

    public void StartAllCountdown()
    {
        _photonView.RPC("CmdStartAllCountdown", RpcTarget.AllViaServer);
    }

    [PunRPC]
    private void CmdStartAllCountdown()
    {
        // Runs on every client but acts on that client's own player, not on the object that sent
        // the RPC, so one call starts every player's countdown.
        LocalPlayerInstance.GetComponent<SonicController>().StartCountdown();
    }

    public void StartCountdown()
    {
        StartCoroutine(StartingCountdown());
    }

    IEnumerator StartingCountdown()
    {
        if (!_isInCountdown)
        {
            Debug.Log("Start countdown");

            // Zeroes movement and runs one vertical step so jump and gravity values are recomputed
            // from rest before the countdown.
            ResetDirection();
            ResetVelocity();
            ManageVerticalForce();

            _isInCountdown = true;
            // Stopping the UI's coroutines keeps an earlier countdown from overlapping the new
            // one.
            _uiManager.StopAllCoroutines();
            yield return StartCoroutine(_uiManager.StartingCountdown());
            _isInCountdown = false;

            _hasControl = true;
        }
    }

    //Infos
    void SetUsername()
    {
        _playerName = PlayerSettings.playerName;
        Debug.Log("Username: " + _playerName);
    }

    void SetLastBestTime()
    {
        // Without a saved key bestTime stays -1, which OnTriggerEnter reads as no recorded time.
        if (PlayerPrefs.HasKey("green_hill_best_time"))
        {
            bestTime = PlayerPrefs.GetFloat("green_hill_best_time");
            _uiManager.SetBestTime(bestTime);
        }
    }

    void SetPlayerColor()
    {
        _playerNumber = PhotonNetwork.LocalPlayer.ActorNumber;
        // The actor number picks this player's color from colorList on every client, buffered so
        // later joiners apply it too; the number must stay below colorList.Length for the lookup
        // in CmdSetColor.
        _photonView.RPC("CmdSetColor", RpcTarget.AllBufferedViaServer, _playerNumber);
    }

    void SetColor(Color pColor)
    {
        // The first renderer takes the color on its second material, the others on their first;
        // CmdSetColor follows the same rule.
        for (int i = 0; i < bodyParts.Length; i++)
        {
            if (i == 0)
            {
                bodyParts[i].materials[1].color = pColor;
            }
            else
            {
                bodyParts[i].materials[0].color = pColor;
            }
        }
    }

    [PunRPC]
    void CmdSetColor(int pNumber)
    {
        _playerColor = colorList[pNumber];

        for (int i = 0; i < bodyParts.Length; i++)
        {
            if (i == 0)
            {
                bodyParts[i].materials[1].color = _playerColor;
            }
            else
            {
                bodyParts[i].materials[0].color = _playerColor;
            }
        }
    }

    public void SetManager(SonicManager pManager)
    {
        // Must run before Update's UI and camera calls and before Respawn, which use the managers
        // assigned here.
        _manager = pManager;

        _cameraManager = _manager.cameraManager;
        _cameraManager.SetCameraTarget(transform, cameraTarget);

        _uiManager = _manager.uiManager;

        _checkpointManager = _manager.checkpointManager;

        _initPosition = _manager.spawnPosition;
        _initRotation = _manager.spawnRotation;
        _spawnPosition = _initPosition;
        _spawnRotation = _initRotation;

        Respawn();

        SetLastBestTime();

        _timer = 0;

        // Broadcasts the manager's racing state as this player's ready flag, buffered for late
        // joiners; while ready, Update advances the race timer.
        _photonView.RPC("CmdIsReady", RpcTarget.AllBufferedViaServer, pManager.isRacing);
    }

    [PunRPC]
    void CmdIsReady(bool pIsReady)
    {
        this.isReady = pIsReady;
        this.hasFinished = false;
    }

    public void SetCheckpointManager(CheckpointManager pCheckpointManager)
    {
        _checkpointManager = pCheckpointManager;
    }

    //Networking
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Both branches must keep the same order and types, because ReceiveNext returns values in
        // the order SendNext wrote them.
        if (stream.IsWriting)
        {
            stream.SendNext(_speed);
            stream.SendNext(_normalSpeed);
            stream.SendNext(_grounded);
            stream.SendNext(_isRunning);
            stream.SendNext(_isDrifting);
            stream.SendNext(_inputAccelerate);
        }
        else
        {
            _speed = (float)stream.ReceiveNext();
            _normalSpeed = (float)stream.ReceiveNext();
            _grounded = (bool)stream.ReceiveNext();
            _isRunning = (bool)stream.ReceiveNext();
            _isDrifting = (bool)stream.ReceiveNext();
            _inputAccelerate = (float)stream.ReceiveNext();
        }
    }

    void Update()
    {
        if (_photonView.IsMine)
        {
            // Without control or during a countdown no input is read, so the input fields keep
            // their last values.
            if (_hasControl && !_isInCountdown)
            {
                ManageInputs();
            }

            if (!_isInCountdown)
            {
                // The timer only runs while ready, so it stops once CmdAddResults clears isReady.
                if (isReady)
                {
                    _timer += Time.deltaTime;
                }

                if (Input.GetButtonDown("Restart"))
                {
                    Respawn();
                }

                // A full restart is only allowed offline during a race; it resets the timer and
                // checkpoints and reruns the countdown.
                if (Input.GetButtonDown("HardRestart") && PhotonNetwork.OfflineMode && _manager.isRacing)
                {
                    HardRespawn();
                }
            }

            ManageUI();
            ManageCamera();
            ManageVisuals();
        }

        // Also runs on remote copies, driven by the values received in OnPhotonSerializeView.
        ManageAnimation();

        // Falling below a height of -100 counts as leaving the level.
        if (_photonView.IsMine && transform.position.y < -100)
        {
            Respawn();
        }
    }

    void ManageInputs()
    {
        if (Input.GetButtonDown("Jump"))
        {
            // Inside the ground grace window a press is a jump, consumed by ManageVerticalForce on
            // the next physics step; later in the air it starts a homing attack once the airborne
            // wait has passed, at most once per airtime.
            if (_outOfGroundTimer < outOfGroundWaitDuration)
            {
                _hasJumped = true;
            }
            else
            {
                if (!_hasDoneHomingAttack && _homingAttackEllapsed >= waitBeforeHomingAttack)
                {
                    InitHomingAttack();
                }
            }
        }

        _inputDirection = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));

        _inputAccelerate = Input.GetAxis("Accelerate");

        // Running mode stays on without throttle while speed exceeds speedMin.
        _isRunning = _inputAccelerate > 0 || _speed > speedMin ? true : false;

        _inputDrift = Input.GetAxis("Drift");

        // The drift axis means drift while accelerating and brake without throttle; above 0.5
        // counts as pressed.
        _isDrifting = _isRunning && _inputAccelerate > 0 && _inputDrift > 0.5f ? true : false;

        _inputTurn = Input.GetAxis("Horizontal");

        _inputBrake = Input.GetAxis("Drift") > 0.5f ? true : false;

        _isBraking = _isRunning && _inputBrake && _inputAccelerate == 0 ? true : false;
    }

    void ManageUI()
    {
        _uiManager.UpdateUI(_isRunning, _speed, _ringCount, _timer);
    }

    void ManageVisuals()
    {
        // Each effect sends an RPC only when the wanted state differs from what is shown, rather
        // than every frame. The trail appears once the grace window has passed.
        bool pCondition = _outOfGroundTimer >= outOfGroundWaitDuration;
        if (trail.activeSelf != pCondition)
        {
            _photonView.RPC("CmdActivateTrail", RpcTarget.AllViaServer, pCondition);
        }

        // Normal mesh while hurt, or when not drifting and still on the ground or in the grace
        // window; otherwise the ball mesh.
        bool pMeshCondition = _isDamaged || (!_isDrifting && _outOfGroundTimer < outOfGroundWaitDuration);
        if (sonicNormalMesh.activeSelf != pMeshCondition)
        {
            _photonView.RPC("CmdSwitchMesh", RpcTarget.AllViaServer, pMeshCondition);
        }

        bool pDriftParticlesCondition = _isDrifting && _grounded;
        if (driftParticles.isPlaying != pDriftParticlesCondition)
        {
            _photonView.RPC("CmdActivateDriftParticles", RpcTarget.AllViaServer, pDriftParticlesCondition);
        }
    }   

    [PunRPC]
    void CmdActivateTrail(bool pActivate)
    {
        trail.SetActive(pActivate);
    }

    [PunRPC]
    void CmdSwitchMesh(bool pActivate)
    {
        sonicNormalMesh.SetActive(pActivate);
        sonicBallMesh.SetActive(!pActivate);
    }

    [PunRPC]
    void CmdActivateDriftParticles(bool pActivate)
    {
        if (pActivate)
        {
            driftParticles.Play();
        }
        else
        {
            driftParticles.Stop();
        }
    }

    void ManageAnimation()
    {
        if (_isRunning)
        {
            ParticleSystem.EmissionModule vEmission;

            animator.SetFloat("speed", _speed);
            animator.SetBool("brake", _isBraking);

            if (_speed > speedMin)
            {
                // Animator speed is five times speed over speedMax, so speed at twice speedMax
                // plays at 10.
                animator.speed = (_speed / speedMax) * 5;
            }
            else
            {
                animator.speed = 1;
            }

            vEmission = groundParticles.emission;
            if (_grounded && _speed > speedMin)
            {
                // The Lerp input works out to 0.25 × speed / speedMax, clamped to 1 by Mathf.Lerp:
                // speed at twice speedMax gives 0.5, so 250 particles per second, reaching 500 at
                // four times speedMax.
                vEmission.rateOverTimeMultiplier = Mathf.Lerp(0, 500, (_speed / speedMax) - (_speed / speedMax) * 0.75f);
            }
            else
            {
                vEmission.rateOverTimeMultiplier = 0;
            }
        }
        else
        {
            ParticleSystem.EmissionModule vEmission;

            animator.speed = 1;
            // Walking feeds its own speed into the same animator parameter.
            animator.SetFloat("speed", _normalSpeed);

            vEmission = groundParticles.emission;
            vEmission.rateOverTimeMultiplier = 0;
        }
    }

    void ManageCamera()
    {
        // Eases the camera target forward, up to 7 units ahead as speed reaches speedMax;
        // Mathf.Lerp keeps it at 7 above that.
        cameraTarget.localPosition = Vector3.Lerp(cameraTarget.localPosition, Vector3.forward * Mathf.Lerp(0, 7, _speed / speedMax), Time.deltaTime * 2f);
        _cameraManager.UpdateCameras(_isRunning, _speed / speedMax);
    }

    //Movements
    void FixedUpdate()
    {
        // Only the owner simulates here; remote copies get no movement from this class.
        if (_photonView.IsMine)
        {
            // Clearing first matters: everything below is summed into _moveDirection and
            // _moveRotation, and ApplyVelocity replaces the Rigidbody velocity with that sum.
            ResetDirection();
            CheckGround();

            if (_hasControl)
            {
                if (_isRunning)
                {
                    CarMovement();
                }
                else
                {
                    NormalMovement();
                }
            }

            // The bumper push and the homing wait run even without control, since both begin by
            // taking control away.
            if (_isBumpering) Bumpering();

            HomingAttack();
        }
    }

    void CheckGround()
    {
        RaycastGround();

        ApplyGround();
    }

    void RaycastGround()
    {
        RaycastHit hit;
        // When fast, the ray follows the body's own down axis so the player can stay on slopes and
        // walls; slower, or if that misses, it looks straight down. Both rays reach 0.7 units.
        if (_speed > speedMin &&
            Physics.Raycast(transform.position, -transform.up, out hit, 0.7f, terrainLayer))
        {
            _groundNormal = hit.normal;
            _grounded = true;
        }
        else if (Physics.Raycast(transform.position, -Vector3.up, out hit, 0.7f, terrainLayer))
        {
            _groundNormal = hit.normal;
            _grounded = true;
        }
        else
        {
            _grounded = false;
            _groundNormal = Vector3.zero;
        }
    }

    void ApplyGround()
    {
        if (_grounded)
        {
            // Turns the body so its up axis meets the ground normal, blending 30 × the step per
            // tick, which is 0.6 with a 0.02 s step.
            _rigidbody.rotation = Quaternion.Lerp(_rigidbody.rotation, Quaternion.FromToRotation(transform.up, _groundNormal) * _rigidbody.rotation, Time.fixedDeltaTime * 30);

            _lastGroundNormal = _groundNormal;

            _outOfGroundTimer = 0;
        }
        else
        {
            // Inside FixedUpdate Time.deltaTime equals the fixed step. With no throttle and no
            // speed the timer runs twice as fast, so the grace window ends in half the time.
            if (_inputAccelerate > 0 || _speed > 0)
            {
                _outOfGroundTimer += Time.deltaTime;
            }
            else
            {
                _outOfGroundTimer += Time.deltaTime * 2f;
            }

            if (_outOfGroundTimer < outOfGroundWaitDuration)
            {
                // Inside the grace window the body keeps aligning to the last ground normal, so
                // short gaps don't tip it.
                _rigidbody.rotation = Quaternion.Lerp(_rigidbody.rotation, Quaternion.FromToRotation(transform.up, _lastGroundNormal) * _rigidbody.rotation, Time.fixedDeltaTime * 30);
            }
            else
            {
                if (!_doingHomingAttack)
                {
                    // After the grace window the body slowly levels to its yaw, except during a
                    // homing attack, whose aim pitch would otherwise be undone.
                    _rigidbody.rotation = Quaternion.Lerp(_rigidbody.rotation, Quaternion.Euler(0, transform.eulerAngles.y, 0), Time.fixedDeltaTime * 2f);
                }
            }
        }
    }

    void CarMovement()
    {
        // Order matters: speed adds forward velocity, torque and drift add yaw and sideways slide,
        // vertical force adds jump and gravity, and only then are rotation and velocity written.
        ManageSpeed();

        ManageTorque();

        ManageDrift();

        ManageVerticalForce();

        ApplyTorque();

        ApplyVelocity();
    }

    void ManageSpeed()
    {
        if (_grounded)
        {
            if (_inputAccelerate > 0)
            {
                if (_isDrifting && _grounded)
                {
                    // Drifting caps speed at 0.8 × speedMax. With speedMax 50, full throttle and a
                    // 0.02 s step, speed rises by 0.25 per step up to 40, and above 40 it drops by
                    // 0.1 per step.
                    if (_speed > speedMax * 0.8f)
                    {
                        _speed -= _inputAccelerate * Time.fixedDeltaTime * 0.1f * speedMax;
                    }
                    else
                    {
                        _speed += _inputAccelerate * Time.fixedDeltaTime * 0.25f * speedMax;

                        _speed = Mathf.Clamp(_speed, 0, speedMax * 0.8f);
                    }

                }
                else
                {
                    if (_speed > speedMax)
                    {
                        _speed -= _inputAccelerate * Time.fixedDeltaTime * 0.2f * speedMax;
                    }
                    else
                    {
                        // Acceleration shrinks as speed nears speedMax: with speedMax 50 and a
                        // 0.02 s step, full throttle adds 0.7 at speed 0 and 0.35 at speed 25.
                        // Speed above speedMax, as from a boost, is worn down by 0.2 × speedMax
                        // per second instead.
                        _speed += _inputAccelerate * Time.fixedDeltaTime * 0.7f * speedMax * ((speedMax - _speed) / speedMax);

                        _speed = Mathf.Clamp(_speed, 0, speedMax);
                    }
                }

            }
            else
            {
                if (_inputBrake)
                {
                    // Braking eases speed toward 0 by 3 × the step each tick.
                    _speed = Mathf.Lerp(_speed, 0, Time.fixedDeltaTime * 3);
                }
                else
                {
                    // Forward velocity divided by the step recovers the forward amount last
                    // written by ApplyVelocity; coasting decays fast when _speed exceeds speedMax
                    // times that, and slowly otherwise.
                    if (_speed > speedMax * (transform.InverseTransformDirection(_rigidbody.velocity).z / Time.fixedDeltaTime))
                    {
                        _speed = Mathf.Lerp(_speed, 0, Time.fixedDeltaTime * 10);
                    }
                    else
                    {
                        _speed = Mathf.Lerp(_speed, 0, Time.fixedDeltaTime * 0.1f);
                    }
                }
            }
        }
        else
        {
            // In the air speed holds during the grace window and only decays after it.
            if (_outOfGroundTimer >= outOfGroundWaitDuration)
            {
                if (_speed > speedMax * (transform.InverseTransformDirection(_rigidbody.velocity).z / Time.fixedDeltaTime))
                {
                    _speed = Mathf.Lerp(_speed, 0, Time.fixedDeltaTime * 5);
                }
                else
                {
                    _speed = Mathf.Lerp(_speed, 0, Time.fixedDeltaTime * 0.05f);
                }
            }
        }

        // ApplyVelocity later multiplies the sum by the step, so speed 50 with a 0.02 s step moves
        // the body 1 unit per second.
        AddVelocity(transform.TransformDirection(Vector3.forward) * _speed, false);
    }

    void ManageVerticalForce()
    {
        // A pending jump only fires inside the grace window, and Jump itself ends that window, so
        // the same request can't fire twice.
        if (_hasJumped)
        {
            if (_outOfGroundTimer < outOfGroundWaitDuration)
            {
                Jump();
            }
        }
        else
        {
            if (_grounded)
            {
                // Touching ground re-arms the homing attack and clears jump and gravity state.
                _hasDoneHomingAttack = false;

                _jumpModifier = 1;
                _verticalVelocity = 0;
                _jumpEllapsed = 0;

                // Presses into the ground in proportion to speed / speedMax, only while grounded.
                AddVelocity(-transform.up * _speed / speedMax * groundStickForce, true);
            }
            else
            {
                if (_jumpEllapsed > 0f)
                {
                    _jumpEllapsed -= Time.fixedDeltaTime * 0.5f;
                }
            }
        }


        //Jump force
        _jump = jumpCurve.Evaluate(_jumpEllapsed) * jumpMax * _jumpModifier;
        // The jump force is the curve at _jumpEllapsed times jumpMax and the modifier, added along
        // the body's up axis.
        AddVelocity(transform.up * _jump, false);

        //Gravity force
        if (!_hasJumped || _outOfGroundTimer >= outOfGroundWaitDuration)
        {
            // _verticalVelocity keeps growing by gravity each tick here and is reset only by the
            // grounded branch above.
            _verticalVelocity += gravity * Time.fixedDeltaTime;
            AddVelocity(Vector3.up * -_verticalVelocity, false);
        }

        // A jump request lasts one physics step; a press that couldn't fire is discarded.
        _hasJumped = false;
    }

    void Jump(float pForceModifier = 1)
    {
        // Setting _outOfGroundTimer to the limit ends the grace window at once, which blocks
        // further jumps and lets airborne logic such as the homing wait begin.
        _jumpModifier = pForceModifier;
        _jumpEllapsed = 1;
        _outOfGroundTimer = outOfGroundWaitDuration;
    }

    void ManageTorque()
    {
        if (_inputTurn != 0)
        {
            // Steering against the current lean drops it to zero for a quick change of direction,
            // except while drifting, where it is held for that tick.
            if ((_torqueEllapsed > 0 && _inputTurn < 0) || (_torqueEllapsed < 0 && _inputTurn > 0))
            {
                if (!_isDrifting)
                {
                    _torqueEllapsed = 0;
                }
            }
            else
            {
                _torqueEllapsed += _inputTurn * Time.fixedDeltaTime * 1;
            }
        }
        else
        {
            _torqueEllapsed = Mathf.Lerp(_torqueEllapsed, 0, Time.fixedDeltaTime * 5);
        }

        _torqueEllapsed = Mathf.Clamp(_torqueEllapsed, -1, 1);

        // Turning is stronger when slow: the factor is 2 at speed 0, 1.5 at half speedMax and 1 at
        // or above speedMax.
        _torque = torqueCurve.Evaluate(_torqueEllapsed) * torqueMax * Mathf.Lerp(2, 1, _speed / speedMax);

        AddTorque(Vector3.up * _torque, false);
        // The same amount is added as sideways velocity, but only while grounded.
        AddVelocity(-transform.right * _torque, true);
    }

    void ManageDrift()
    {
        if (_inputTurn != 0 && _inputAccelerate > 0)
        {
            if (_grounded && _isDrifting)
            {
                float vCalcTurn = _inputTurn;

                // Multiplying by the lean's sign makes steering toward the lean grow
                // _driftEllapsed and steering away shrink it; Mathf.Sign returns 1 for zero.
                if (Mathf.Sign(_torqueEllapsed) < 0)
                {
                    vCalcTurn *= -1;
                }

                _driftEllapsed += vCalcTurn * Time.fixedDeltaTime * driftTorqueCoefficient;
            }
        }
        else
        {
            if (!_isDrifting && _grounded)
            {
                _driftEllapsed = Mathf.Lerp(_driftEllapsed, 0, Time.fixedDeltaTime * driftTorqueCoefficient * 5);
            }

            if (!_grounded)
            {
                _driftEllapsed = Mathf.Lerp(_driftEllapsed, 0, Time.fixedDeltaTime * driftTorqueCoefficient * 1);
            }
        }

        if (_isDrifting)
        {
            if (_outOfGroundTimer < outOfGroundWaitDuration && _inputTurn != 0)
            {
                _driftSlideEllapsed += Time.fixedDeltaTime * 2;
            }

            // Drift yaw and slide take their direction from the torque's sign; the slide is scaled
            // by speed / speedMax here and again when applied below, so it grows with the square
            // of that ratio.
            _drift = driftCurve.Evaluate(_driftEllapsed) * driftTorqueMax * Mathf.Sign(_torque);

            if (_torque != 0)
            {
                _driftSlide = driftCurve.Evaluate(_driftSlideEllapsed) * driftSlideMax * Mathf.Sign(_torque) * (_speed / speedMax);
            }
        }
        else
        {
            // Releasing drift eases every drift value back to zero rather than cutting it.
            _driftSlideEllapsed = Mathf.Lerp(_driftSlideEllapsed, 0, Time.fixedDeltaTime * 5);
            _driftEllapsed = Mathf.Lerp(_driftEllapsed, 0, Time.fixedDeltaTime * driftTorqueCoefficient);
            _drift = Mathf.Lerp(_drift, 0, Time.fixedDeltaTime * driftTorqueCoefficient);
            _driftSlide = Mathf.Lerp(_driftSlide, 0, Time.fixedDeltaTime * driftTorqueCoefficient);
        }

        _driftEllapsed = Mathf.Clamp(_driftEllapsed, -1, 1);
        AddTorque(Vector3.up * _drift, true);
        AddVelocity(-transform.right * _driftSlide * (_speed / speedMax), false);
    }

    void NormalMovement()
    {
        animator.SetBool("brake", false);

        // Walking zeroes car speed; walking speed ramps from 0 to normalSpeedMax over 0.5 s of
        // input and back to 0 in 0.25 s without it.
        _speed = 0;
        if (_inputDirection != Vector3.zero)
        {
            _normalSpeedEllapsed += Time.deltaTime * 2;
        }
        else
        {
            _normalSpeedEllapsed -= Time.deltaTime * 4;
        }

        _normalSpeedEllapsed = Mathf.Clamp(_normalSpeedEllapsed, 0, 1);

        _normalSpeed = Mathf.Lerp(0, normalSpeedMax, _normalSpeedEllapsed);

        if (_outOfGroundTimer < outOfGroundWaitDuration)
        {
            // Input is turned into world space through the camera's direction, so movement is
            // relative to the camera's heading.
            _rotationDirection = _cameraManager.cameraDirection.TransformDirection(_inputDirection.normalized);

            if (_inputDirection != Vector3.zero)
            {
                _rigidbody.rotation = Quaternion.Lerp(_rigidbody.rotation, Quaternion.LookRotation(_rotationDirection), Time.fixedDeltaTime * 20);
            }

            AddVelocity(transform.forward * _normalSpeed, false);
        }
        else
        {
            // In the air the direction and the turn follow input ten times more slowly than on the
            // ground, and velocity follows the blended direction rather than the body's facing.
            _rotationDirection = Vector3.Lerp(_rotationDirection, _cameraManager.cameraDirection.TransformDirection(_inputDirection.normalized), Time.fixedDeltaTime * 2);

            if (_inputDirection != Vector3.zero)
            {
                _rigidbody.rotation = Quaternion.Lerp(_rigidbody.rotation, Quaternion.LookRotation(_rotationDirection), Time.fixedDeltaTime * 2);
            }

            AddVelocity(_rotationDirection * _normalSpeed, false);
        }

        ManageVerticalForce();

        ApplyVelocity();
    }

    void ResetDirection()
    {
        _moveDirection = Vector3.zero;
        _moveRotation = Vector3.zero;
    }

    void AddVelocity(Vector3 pForceVector, bool pNeedGround)
    {
        // With pNeedGround the contribution is dropped while airborne, as for ground stick, torque
        // slide and drift yaw.
        if (pNeedGround)
        {
            if (_grounded)
            {
                _moveDirection += pForceVector;
            }
        }
        else
        {
            _moveDirection += pForceVector;
        }
    }

    void AddTorque(Vector3 pTorqueForce, bool pNeedGround)
    {
        if (pNeedGround)
        {
            if (_grounded)
            {
                _moveRotation += pTorqueForce;
            }
        }
        else
        {
            _moveRotation += pTorqueForce;
        }
    }

    void ApplyTorque()
    {
        // _moveRotation is in degrees per second; multiplying by the step gives this tick's
        // rotation, applied in the body's local frame.
        _rigidbody.rotation *= Quaternion.Euler(_moveRotation * Time.fixedDeltaTime);
    }

    void ApplyVelocity()
    {
        // Overwrites whatever velocity the physics engine produced since the last write.
        _rigidbody.velocity = _moveDirection * Time.fixedDeltaTime;
        _lastVelocity = _rigidbody.velocity;
    }

    void OnCollisionEnter(Collision collision)
    {
        if (_photonView.IsMine)
        {
            CheckFloorCollision(collision);
        }
    }

    void CheckFloorCollision(Collision pCollision)
    {
        // A terrain hit counts as landing only after half the grace window in the air and above
        // speed 500; the bitmask test checks that the hit object's layer is in terrainLayer.
        if (_outOfGroundTimer > outOfGroundWaitDuration / 2f &&
            _speed > 500f &&
            (terrainLayer.value & (1 << pCollision.gameObject.layer)) == (1 << pCollision.gameObject.layer))
        {
            // A contact normal more than 150 degrees from the facing means a head-on hit, which
            // cancels the jump instead of becoming ground.
            if (Vector3.Angle(transform.forward, pCollision.contacts[0].normal) < 150 ||
                Vector3.Angle(transform.forward, pCollision.contacts[0].normal) > 210)
            {
                _groundNormal = pCollision.contacts[0].normal;
                _grounded = true;
                // Rerunning ground, vertical force and velocity right away snaps the player onto
                // the surface without waiting for the next raycast.
                ApplyGround();

                ManageVerticalForce();
                ApplyVelocity();
            }
            else
            {
                _jumpEllapsed = 0;
                _jump = 0;

                ManageVerticalForce();
            }
        }
    }

    //Game management
    void OnTriggerEnter(Collider other)
    {
        if (_photonView.IsMine)
        {
            if (other.CompareTag("Gate"))
            {
                LoadScene("GreenHill");
            }

            if (other.CompareTag("Respawn"))
            {
                Respawn();
            }

            if (other.CompareTag("Finish"))
            {
                // A negative bestTime means no time recorded yet, so the first finish always saves
                // and later ones save only when faster; the time goes to PlayerPrefs and,
                // buffered, to every copy of this player.
                if (bestTime < 0)
                {
                    _uiManager.SetBestTime(_timer);
                    PlayerPrefs.SetFloat("green_hill_best_time", _timer);
                    PlayerPrefs.Save();
                    _photonView.RPC("CmdSetBestTime", RpcTarget.AllBufferedViaServer, _timer);
                }
                else if (this._timer < bestTime)
                {
                    _uiManager.SetBestTime(_timer);
                    PlayerPrefs.SetFloat("green_hill_best_time", _timer);
                    PlayerPrefs.Save();
                    _photonView.RPC("CmdSetBestTime", RpcTarget.AllBufferedViaServer, _timer);
                }

                // Offline, finishing restarts the run at once; online it stops the player and
                // posts results.
                if (PhotonNetwork.OfflineMode)
                {
                    HardRespawn();
                }
                else
                {
                    ShowResults(true);
                }
            }

            if (other.CompareTag("Checkpoint"))
            {
                // Respawns half a unit above the checkpoint, facing its direction.
                _spawnPosition = other.transform.position + Vector3.up * 0.5f;
                _spawnRotation = other.transform.rotation;

                other.GetComponent<Checkpoint>().SetCheckpoint();
            }

            if (other.CompareTag("Enemy"))
            {
                // The ball mesh shows when not hurt and either drifting or past the grace window,
                // and being a ball makes contact an attack: control returns, the homing attack is
                // re-armed, and the player bounces with a 1.25× jump while the master client
                // damages the enemy.
                if (sonicBallMesh.activeSelf)
                {
                    _hasControl = true;
                    _hasDoneHomingAttack = false;
                    _homingAttackEllapsed = 0;

                    _rigidbody.rotation = Quaternion.Euler(0, transform.eulerAngles.y, 0);
                    _verticalVelocity = 0;
                    _hasJumped = true;

                    Jump(1.25f);

                    _photonView.RPC("CmdDestroyEnemy", RpcTarget.MasterClient, other.GetComponent<PhotonView>().ViewID);
                }
                else
                {
                    if (!_isDamaged)
                    {
                        // With rings the hit costs all of them and knocks the player back; with
                        // none it sends the player to the last spawn point.
                        if (_ringCount > 0)
                        {
                            StartCoroutine(TakingDamage(other.gameObject));
                        }
                        else
                        {
                            Respawn();
                        }
                    }
                }
            }

            if (other.CompareTag("Trap"))
            {
                if (!_isDamaged)
                {
                    if (_ringCount > 0)
                    {
                        StartCoroutine(TakingDamage(other.gameObject));
                    }
                    else
                    {
                        Respawn();
                    }
                }
            }

            if (other.CompareTag("Collectible"))
            {
                if (!_isDamaged)
                {
                    // The ring counts locally at once; removing it is left to the master client,
                    // through TakeRing for a NormalRing and destruction for a DamageRing.
                    _ringCount++;

                    if (other.GetComponent<NormalRing>())
                    {
                        _photonView.RPC("CmdTakeRing", RpcTarget.MasterClient, other.GetComponent<PhotonView>().ViewID);
                    }
                    else if (other.GetComponent<DamageRing>())
                    {
                        _photonView.RPC("CmdDestroyRing", RpcTarget.MasterClient, other.GetComponent<PhotonView>().ViewID);
                    }
                }
            }

            if (other.CompareTag("Bumper"))
            {
                InitBumper(other.transform);
            }

            if (other.CompareTag("Accelerator"))
            {
                if (_grounded)
                {
                    // Grounded players snap onto the booster's position and facing, lose any turn,
                    // and gain speedMax / 3 capped at twice speedMax; with speedMax 50 that is
                    // about 16.7, up to 100.
                    _rigidbody.position = other.transform.position + other.transform.up * 0.5f;
                    _rigidbody.rotation = other.transform.rotation;
                    _torque = 0;
                    _torqueEllapsed = 0;

                    _speed += speedMax / 3;
                    _speed = Mathf.Clamp(_speed, 0, speedMax * 2);
                }
            }
        }
    }

    [PunRPC]
    void CmdSetBestTime(float pTime)
    {
        bestTime = pTime;
    }

    [PunRPC]
    void CmdDestroyEnemy(int pViewID)
    {
        // Runs only on the master client, where OnTriggerEnter sends it.
        PhotonNetwork.GetPhotonView(pViewID).GetComponent<EnemyCollision>().TakeDamage();
    }

    [PunRPC]
    void CmdTakeRing(int pViewID)
    {
        PhotonNetwork.Instantiate("FX/RingParticles", transform.position, Quaternion.identity);
        PhotonNetwork.GetPhotonView(pViewID).GetComponent<NormalRing>().TakeRing();
    }

    [PunRPC]
    void CmdDestroyRing(int pViewID)
    {
        PhotonView vRingView = PhotonNetwork.GetPhotonView(pViewID);
        // A ring already gone, such as one removed by an earlier request, leaves nothing to do, so
        // the request is ignored.
        if (vRingView == null || vRingView.GetComponent<DamageRing>() == null)
        {
            return;
        }

        PhotonNetwork.Instantiate("FX/RingParticles", transform.position, Quaternion.identity);
        PhotonNetwork.Destroy(vRingView);
    }

    IEnumerator TakingDamage(GameObject pEnemy)
    {
        Debug.Log("TAKE DAMAGE");

        // Rings spawn before _ringCount is cleared, because SpawnRings reads the count.
        SpawnRings();

        ResetDirection();
        ResetVelocity();

        _hasControl = false;
        _isDamaged = true;
        _ringCount = 0;

        // Knockback points straight back along the ground: facing reversed, with height removed.
        Vector3 vDirection = transform.forward * -1;
        vDirection.y = 0;
        vDirection.Normalize();

        float vEllapsed = 0;
        float ovDuration = 0.25f;

        _photonView.RPC("CmdDamageAnimation", RpcTarget.AllViaServer);

        // For 0.25 s the player is pushed at twice normalSpeedMax, rebuilt each physics step;
        // control then returns, but _isDamaged stays on 0.25 s longer so further hits are ignored.
        while (vEllapsed < ovDuration)
        {
            vEllapsed += Time.fixedDeltaTime;

            AddVelocity(vDirection * normalSpeedMax * 2f, false);
            ApplyVelocity();
            yield return new WaitForFixedUpdate();
        }

        _hasControl = true;

        yield return new WaitForSeconds(0.25f);
        _isDamaged = false;
    }

    void SpawnRings()
    {
        for (int i = 0; i < _ringCount; i++)
        {
            // Each ring starts one unit from the player at a random angle of 90 to 270 degrees
            // from the facing, which is behind, and two units up.
            float vAngle = Random.Range(90f, 270f);
            Vector3 vOffset = transform.position + Quaternion.AngleAxis(vAngle, Vector3.up) * transform.forward * 1f + transform.up * 2;

            _photonView.RPC("CmdSpawnRings", RpcTarget.MasterClient, vOffset, vAngle);
        }
    }

    [PunRPC]
    void CmdSpawnRings(Vector3 pPosition, float pAngle)
    {
        GameObject vObject = PhotonNetwork.Instantiate("Collectibles/RingPhysic", pPosition, Quaternion.Euler(0, pAngle, 0));
        // The force is in the ring's local axes, 150 up and 300 along the facing set from pAngle.
        vObject.GetComponent<Rigidbody>().AddForce(vObject.transform.TransformDirection(0, 150, 300));
    }

    [PunRPC]
    void CmdDamageAnimation()
    {
        animator.speed = 1;
        animator.SetTrigger("damage");

        // Flashes white and back three times, 0.1 s per step.
        StartCoroutine(DamageColor());
    }

    IEnumerator DamageColor()
    {
        SetColor(Color.white);
        yield return new WaitForSeconds(0.1f);
        SetColor(_playerColor);
        yield return new WaitForSeconds(0.1f);
        SetColor(Color.white);
        yield return new WaitForSeconds(0.1f);
        SetColor(_playerColor);
        yield return new WaitForSeconds(0.1f);
        SetColor(Color.white);
        yield return new WaitForSeconds(0.1f);
        SetColor(_playerColor);
    }

    void HomingAttack()
    {
        // Airborne time past the grace window counts toward the homing wait; on the ground or
        // inside the window it resets.
        if (_outOfGroundTimer >= outOfGroundWaitDuration)
        {
            if (_homingAttackEllapsed < waitBeforeHomingAttack)
            {
                _homingAttackEllapsed += Time.fixedDeltaTime;
            }
        }
        else
        {
            _homingAttackEllapsed = 0;
        }
    }

    IEnumerator HomingAttacking()
    {
        // Two phases: aiming for up to aimDuration while Jump is held, with the UI timer filling
        // from 0 to 1, then a dash straight ahead. Respawn clears _doingHomingAttack, which ends
        // either phase.
        _doingHomingAttack = true;

        float vEllapsed = 0;
        while (vEllapsed < aimDuration && _doingHomingAttack)
        {
            vEllapsed += Time.fixedDeltaTime;

            _uiManager.SetAimTimer(vEllapsed / aimDuration);

            AimControl();

            HomingAttackRaycast();

            if (!Input.GetButton("Jump"))
            {
                break;
            }
            yield return new WaitForFixedUpdate();
        }

        _cameraManager.SetAimCamera(false);

        _uiManager.ActivateAiming(false);
        _photonView.RPC("CmdAimParticles", RpcTarget.AllBufferedViaServer, false);
        _photonView.RPC("CmdAttackParticles", RpcTarget.AllBufferedViaServer);

        _attack = true;
        // Running mode is turned on for the dash; the speed kept afterwards makes ManageInputs
        // keep it on while above speedMin.
        _isRunning = true;
        SetBallAlpha(1f);
        vEllapsed = 0;

        // The dash stops on timeout, on landing or on cancellation. With homingAttackSpeed 2000
        // and a 0.02 s step the velocity is 40 units per second, 20 units over the default 0.5 s.
        while (vEllapsed < attackDuration && _attack && !_grounded && _doingHomingAttack)
        {
            vEllapsed += Time.fixedDeltaTime;

            _speed = homingAttackSpeed;
            _rigidbody.velocity = transform.forward * homingAttackSpeed * Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }

        if (_doingHomingAttack)
        {
            _speed = homingAttackSpeed;
        }

        _hasControl = true;
        _attack = false;
        _doingHomingAttack = false;
    }

    void InitHomingAttack()
    {
        // Motion is cleared and the body leveled to its yaw so aiming starts from rest;
        // transform.rotation is set too so code reading the transform sees it at once.
        ResetVelocity();

        _rotationDirection = transform.forward;
        _rotationDirection.y = 0;

        _rigidbody.rotation = Quaternion.Euler(0, transform.eulerAngles.y, 0);
        _rigidbody.velocity = Vector3.zero;
        transform.rotation = _rigidbody.rotation;

        _isRunning = false;
        // Without control FixedUpdate moves nothing, so only the coroutine moves the player until
        // it ends.
        _hasControl = false;
        _hasDoneHomingAttack = true;

        _cameraManager.SetAimCamera(true);

        _uiManager.ActivateAiming(true);

        _aimRotation = Quaternion.identity;

        _photonView.RPC("CmdAimParticles", RpcTarget.AllBufferedViaServer, true);

        // The ball turns translucent while aiming and opaque again for the dash.
        SetBallAlpha(0.3f);

        StartCoroutine(HomingAttacking());
    }

    void AimControl()
    {
        float vAxisX = Input.GetAxis("Horizontal");
        float vAxisY = Input.GetAxis("Vertical") * -1;

        if (vAxisX != 0 || vAxisY != 0)
        {
            // Aim speed eases toward aimSpeedMax while input is held and drops to 0 on release; at
            // aim speed 100 and a 0.02 s step, full input turns 2 degrees per step. Vertical input
            // is inverted.
            _aimSpeed = Mathf.Lerp(_aimSpeed, aimSpeedMax, Time.fixedDeltaTime * 4);
        }
        else
        {
            _aimSpeed = 0;
        }

        vAxisX *= _aimSpeed * Time.fixedDeltaTime;
        vAxisY *= _aimSpeed * Time.fixedDeltaTime;

        _aimSpeed = Mathf.Clamp(_aimSpeed, 0, aimSpeedMax);

        // Yaw turns around world up, pitch around the body's right axis, both applied on top of
        // the current rotation.
        _aimRotation = Quaternion.AngleAxis(vAxisX, Vector3.up) * Quaternion.AngleAxis(vAxisY, transform.right);

        _rigidbody.MoveRotation(_aimRotation * transform.rotation);
    }

    void HomingAttackRaycast()
    {
        RaycastHit vHit;
        // The probe starts one unit ahead with radius 0.5 and reaches twice the dash length: with
        // 2000, a 0.02 s step and 0.5 s that is 40 units. Enemies and bumpers turn the reticle
        // yellow.
        if (Physics.SphereCast(transform.position + transform.forward, 0.5f, transform.forward, out vHit, homingAttackSpeed * Time.fixedDeltaTime * attackDuration * 2f))
        {
            if (vHit.collider.CompareTag("Enemy") || vHit.collider.CompareTag("Bumper"))
            {
                _uiManager.SetAimColor(true, Color.yellow);
            }
            else
            {
                _uiManager.SetAimColor(false);
            }
        }
        else
        {
            _uiManager.SetAimColor(false);
        }
    }

    void SetBallAlpha(float pAlpha)
    {
        Color vColor = sonicBallMesh.GetComponent<Renderer>().material.color;
        vColor.a = pAlpha;
        // Renderer.material gives this renderer its own material instance, so only this ball
        // changes.
        sonicBallMesh.GetComponent<Renderer>().material.color = vColor;
    }

    [PunRPC]
    void CmdAimParticles(bool pActivate)
    {
        if (pActivate)
        {
            aimParticles.Play();
        }
        else
        {
            aimParticles.Stop();
        }
    }

    [PunRPC]
    void CmdAttackParticles()
    {
        attackParticles.Play();
    }

    void InitBumper(Transform pBumperTransform)
    {
        _bumperTransform = pBumperTransform;
        // Places the player one unit in front of the bumper, facing its direction, and ends the
        // grace window so the player is treated as airborne.
        _rigidbody.position = _bumperTransform.position + pBumperTransform.forward;
        _rigidbody.rotation = _bumperTransform.rotation;
        transform.rotation = _rigidbody.rotation;
        ResetVelocity();

        _rotationDirection = transform.forward;
        _rotationDirection.y = 0;

        _outOfGroundTimer = outOfGroundWaitDuration;
        _bumperEllapsed = 0;
        _isRunning = false;
        _isBumpering = true;
        _hasControl = false;

        // Instantiated over the network so every client sees the effect.
        PhotonNetwork.Instantiate("FX/BumperParticles", _rigidbody.position + _rigidbody.transform.up * 0.5f, _rigidbody.rotation);
    }

    void Bumpering()
    {
        if (_bumperEllapsed < _bumperDuration)
        {
            _bumperEllapsed += Time.fixedDeltaTime;

            if (_bumperTransform != null)
            {
                // Over _bumperDuration speed falls from speedMax to 0, and the push along the
                // bumper's facing falls from jumpMax × 5 to 0; with 0.75 s and jumpMax 200 it
                // starts at 1000.
                _speed = Mathf.Lerp(speedMax, 0, _bumperEllapsed / _bumperDuration);
                AddVelocity(_bumperTransform.forward * Mathf.Lerp(jumpMax * 5, 0, _bumperEllapsed / _bumperDuration), false);
                ApplyVelocity();
            }

            // Reaching ground ends the launch early and returns control.
            if (_grounded)
            {
                _bumperEllapsed = 0;
                _bumperTransform = null;
                _isBumpering = false;
                _hasControl = true;
            }

            Debug.Log("is bumpering");
        }
        else
        {
            _bumperEllapsed = 0;
            _bumperTransform = null;
            _isBumpering = false;
            _hasControl = true;
        }
    }

    public void Respawn()
    {
        // The camera warp uses the jump in position so cameras move with the player instead of
        // sweeping across the level.
        Vector3 vPreviousPosition = transform.position;

        _ringCount = 0;

        // Only position and rotation change; control, damage state and the race timer stay as they
        // were.
        transform.position = _spawnPosition;
        _rigidbody.rotation = _spawnRotation;

        _isRunning = false;
        _doingHomingAttack = false;
        // Setting the bumper time to its limit ends any active launch on the next step.
        _bumperEllapsed = _bumperDuration;

        _cameraManager.WarpCameras(_spawnPosition - vPreviousPosition);

        ResetVelocity();
    }

    public void HardRespawn()
    {
        Vector3 vPreviousPosition = transform.position;

        _timer = 0;
        _ringCount = 0;

        _spawnPosition = _initPosition;
        _spawnRotation = _initRotation;

        transform.position = _initPosition;
        _rigidbody.rotation = _initRotation;

        _isRunning = false;
        _doingHomingAttack = false;
        _bumperEllapsed = _bumperDuration;

        // Unlike Respawn, this also discards checkpoint progress and the timer and reruns the
        // start countdown.
        _checkpointManager.ResetCheckpoints();

        _cameraManager.WarpCameras(_initPosition - vPreviousPosition);

        StartCoroutine(StartingCountdown());
    }

    public void ShowResults(bool pHasFinished)
    {
        ResetVelocity();
        // ResetVelocity only clears the internal speed values, so the Rigidbody is zeroed
        // directly, and control is taken away so no input moves the player afterwards.
        _rigidbody.velocity = Vector3.zero;
        _hasControl = false;

        _photonView.RPC("CmdAddResults", RpcTarget.AllViaServer, this._playerName, this._timer, pHasFinished);
    }

    [PunRPC]
    void CmdAddResults(string pName, float pTimer, bool pHasFinished)
    {
        this.isReady = false;
        this.hasFinished = true;
        // Every client marks this player finished and reports the result; the last argument tells
        // the manager whether the entry is the local player's.
        FindObjectOfType<SonicManager>().AddPlayerInfos(pName, pTimer, pHasFinished, _photonView.IsMine);
    }

    void ResetVelocity()
    {
        // Clears speed, input direction and the elapsed timers behind jump, torque, drift and
        // gravity, but not the Rigidbody's velocity.
        _inputDirection = Vector3.zero;
        _normalSpeed = 0;

        _speed = 0;
        _jumpEllapsed = 0;
        _torqueEllapsed = 0;
        _driftEllapsed = 0;
        _driftSlideEllapsed = 0;
        _verticalVelocity = 0;
    }
}
