/*
 * Keeps one virtual camera active at a time. Awake turns on the first camera in virtualCameras,
 * sets the static Instance and shows the background. Holding Left Shift and pressing 1 or 2
 * switches to the first or second camera.
 */
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;

public class CameraManager : MonoBehaviour
{
    public static CameraManager Instance;

    public GameObject background;

    public CinemachineVirtualCamera virtualCamera;
    public CinemachineTargetGroup targetGroup;
    public Camera camera;

    public List<CinemachineVirtualCamera> virtualCameras;
	
	private void Awake()
    {
        ActivateCamera(0);
        Instance = this;
        background.SetActive(true);
    }

    void Update()
    {
        if (Input.GetKey(KeyCode.LeftShift))
        {
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                ActivateCamera(0);
            } else
            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                ActivateCamera(1);
            }
        }
    }

    private void ActivateCamera(int idx)
    {
        // Every camera whose index differs is turned off, so an index past the end of the list
        // turns them all off.
        for (int i = 0; i < virtualCameras.Count; i++)
        {
            virtualCameras[i].gameObject.SetActive(i == idx);
        }
    }
}
