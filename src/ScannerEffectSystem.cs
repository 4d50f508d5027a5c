/*
 * Drives a scan-ring image effect on this camera. StartScanner records a world origin and resets
 * the radius, Update grows ScanDistance by 5 units per second, and OnRenderImage passes both to
 * EffectMaterial before drawing a full-screen quad. RaycastCornerBlit gives each quad corner the
 * ray from the camera to that far-plane corner, so the shader can rebuild world positions from
 * depth. Instance points to the most recently awakened component.
 */
using UnityEngine;

public class ScannerEffectSystem : MonoBehaviour
{
    public static ScannerEffectSystem Instance;
    public Material EffectMaterial;
    public float ScanDistance;
    private Vector3 ScannerOrigin;
    private Camera _camera;

    private bool _scanning;

    private void Awake()
    {
        Instance = this;
    }

    private void Update()
    {
        if (_scanning)
        {
            ScanDistance += Time.deltaTime * 5f;
        }
    }

    /// <summary>
    /// Restarts the ring from zero at position; _scanning is never cleared here, so ScanDistance
    /// keeps growing until the next call or disable.
    /// </summary>
    public void StartScanner(Vector3 position)
    {
        _scanning = true;
        ScanDistance = 0;
        ScannerOrigin = position;
    }

    private void OnEnable()
    {
        _camera = GetComponent<Camera>();
        // The effect needs a depth texture to sample for reconstructing world positions.
        _camera.depthTextureMode = DepthTextureMode.Depth;
    }

    private void OnDisable()
    {
        // OnRenderImage no longer runs once disabled, so the zero radius is written to the
        // material here.
        ScanDistance = 0;
        EffectMaterial.SetFloat("_ScanDistance", ScanDistance);
    }

    [ImageEffectOpaque]
    private void OnRenderImage(RenderTexture src, RenderTexture dst)
    {
        EffectMaterial.SetVector("_WorldSpaceScannerPos", ScannerOrigin);
        EffectMaterial.SetFloat("_ScanDistance", ScanDistance);

        RaycastCornerBlit(src, dst, EffectMaterial);
    }

    private void RaycastCornerBlit(RenderTexture source, RenderTexture dest, Material mat)
    {
        float camFar = _camera.farClipPlane;
        float camFov = _camera.fieldOfView;
        float camAspect = _camera.aspect;

        float fovWHalf = camFov * 0.5f;

        Vector3 toRight = _camera.transform.right * Mathf.Tan(fovWHalf * Mathf.Deg2Rad) * camAspect;
        Vector3 toTop = _camera.transform.up * Mathf.Tan(fovWHalf * Mathf.Deg2Rad);

        Vector3 topLeft = (_camera.transform.forward - toRight + toTop);
        // All four corner vectors have the same length, so this one scale serves for all of them.
        // Example: fov 60 and aspect 1 give tan 30° ≈ 0.577, so the vector length is √(1 + 0.333 +
        // 0.333) ≈ 1.29, and with a far plane of 100 camScale ≈ 129.
        float camScale = topLeft.magnitude * camFar;

        topLeft.Normalize();
        topLeft *= camScale;

        Vector3 topRight = (_camera.transform.forward + toRight + toTop);
        topRight.Normalize();
        topRight *= camScale;

        Vector3 bottomRight = (_camera.transform.forward + toRight - toTop);
        bottomRight.Normalize();
        bottomRight *= camScale;

        Vector3 bottomLeft = (_camera.transform.forward - toRight - toTop);
        bottomLeft.Normalize();
        bottomLeft *= camScale;

        RenderTexture.active = dest;

        mat.SetTexture("_MainTex", source);

        GL.PushMatrix();
        GL.LoadOrtho(); // Note: z value of vertices don't make a difference because we are using ortho projection

        mat.SetPass(0);

        GL.Begin(GL.QUADS);

        // Texcoord 0 carries the screen UV and texcoord 1 the corner ray; the GPU interpolates the
        // rays across the quad into per-pixel view rays.
        GL.MultiTexCoord2(0, 0.0f, 0.0f); // BL
        GL.MultiTexCoord(1, bottomLeft);
        GL.Vertex3(0.0f, 0.0f, 0.0f);

        GL.MultiTexCoord2(0, 1.0f, 0.0f); // BR
        GL.MultiTexCoord(1, bottomRight);
        GL.Vertex3(1.0f, 0.0f, 0.0f);

        GL.MultiTexCoord2(0, 1.0f, 1.0f); // TR
        GL.MultiTexCoord(1, topRight);
        GL.Vertex3(1.0f, 1.0f, 0.0f);

        GL.MultiTexCoord2(0, 0.0f, 1.0f); // TL
        GL.MultiTexCoord(1, topLeft);
        GL.Vertex3(0.0f, 1.0f, 0.0f);

        GL.End();
        GL.PopMatrix();
    }
}
