/*
 * Drops dirt marks on the floor under an object on a timer, and on demand as a scaled burst.
 * Update counts paintTimer down each frame and calls Paint when it reaches zero. Paint and
 * PaintExplosion both choose a brush size, a random rotation and a point one unit above the object
 * with a small sideways jitter. They then ask PaintDirtManager whether that spot needs painting,
 * and if so send a buffered DirtFloor RPC to every client. Only the locally owned photonView
 * sends, so each mark is issued once, and the timer stands still while an attached GrabObject is
 * enabled and grabbable.
 */
using UnityEngine;

public class CreateDirtBelow : Photon.Pun.MonoBehaviourPun
{
    public float minBrushSize;
    public float maxBrushSize;
    /// <summary>
    /// When set, the brush grows by brushIncrease on each paint and painting stops at maxBrushSize;
    /// otherwise every paint picks a random size in range.
    /// </summary>
    [SerializeField] bool progressive;
    /// <summary>
    /// Starts at 0, so the first progressive step is clamped up to minBrushSize.
    /// </summary>
    float currentBrushSize;
    Transform ownerTransform;
    public DirtType dirtType = DirtType.Alien;
    /// <summary>
    /// Starts at 0, so the first Update that is not blocked paints at once.
    /// </summary>
    float paintTimer;
    [SerializeField] float paintDelay = 0.2f;
    [SerializeField, Sirenix.OdinInspector.ShowIf("progressive")] float brushIncrease = 0.01f;
    EnemyAI enemy;
    GrabObject grabObject;

    // Properties
    public float PaintDelay { get => paintDelay; set => paintDelay = value; }
    public float BrushIncrease { get => brushIncrease; set => brushIncrease = value; }
    public bool Progressive { get => progressive; set => progressive = value; }

    void Awake()
    {
        ownerTransform = GetComponent<Transform>();
        enemy = GetComponent<EnemyAI>();

        if (enemy)
            grabObject = enemy.GetComponent<GrabObject>();
    }

    void Update()
    {
        // Returns before the timer is decremented, so grabbable time does not count toward the
        // next paint.
        if (grabObject != null && grabObject.enabled && grabObject.CanBeGrabbed)
            return;

        paintTimer -= Time.deltaTime;
        if (paintTimer <= 0f)
        {
            if (progressive)
            {
                // With min 0.5, max 1 and increase 0.25, the size goes 0.5 (clamped up from 0.25),
                // then 0.75, then 1.0, which triggers the reset below.
                currentBrushSize = Mathf.Clamp(currentBrushSize + brushIncrease, minBrushSize, maxBrushSize);
                if (currentBrushSize >= maxBrushSize)
                {
                    currentBrushSize = minBrushSize;
                    // Disabling stops further Updates, but the Paint below still runs once with
                    // the size already reset to minBrushSize.
                    this.enabled = false;
                }
            }
            Paint();
            paintTimer = paintDelay;
        }
    }

    void Paint()
    {
        if (photonView.IsMine)
        {
            float bs = progressive ? currentBrushSize : Random.Range(minBrushSize, maxBrushSize);
            // The int overload of Random.Range excludes its upper bound, so this is a whole angle
            // from 0 to 359.
            float termicFactor = Random.Range(0, 360);
            Vector3 paintPos = ownerTransform.position + Vector3.up + new Vector3(Random.Range(-0.2f, 0.2f), 0f, 0f);
            // Non-enemy owners always count as active; enemies count only while inVisibleRoom. The
            // same flag goes to both the check and the RPC.
            bool activeEnemy = enemy == null || enemy.inVisibleRoom;
            if (PaintDirtManager.Instance.NeedsToPaintPosition(dirtType, paintPos, termicFactor, bs, activeEnemy))
            {
                // AllBuffered makes Photon replay the mark to clients that join later.
                PaintDirtManager.Instance.photonView.RPC("DirtFloor", Photon.Pun.RpcTarget.AllBuffered, dirtType, paintPos, termicFactor, bs, activeEnemy);
            }
        }
    }

    /// <summary>
    /// Ignores progressive and the timer; the random size is scaled by size, so min 0.5, max 1 and
    /// size 3 give a brush from 1.5 to 3.
    /// </summary>
    public void PaintExplosion(float size)
    {
        if (photonView.IsMine)
        {
            float bs = Random.Range(minBrushSize, maxBrushSize) * size;
            float termicFactor = Random.Range(0, 360);
            Vector3 paintPos = ownerTransform.position + Vector3.up + new Vector3(Random.Range(-0.2f, 0.2f), 0f, 0f);
            bool activeEnemy = enemy == null || enemy.inVisibleRoom;
            if (PaintDirtManager.Instance.NeedsToPaintPosition(dirtType, paintPos, termicFactor, bs, activeEnemy))
            {
                PaintDirtManager.Instance.photonView.RPC("DirtFloor", Photon.Pun.RpcTarget.AllBuffered, dirtType, paintPos, termicFactor, bs,activeEnemy);
            }
        }
    }
}
