/*
 * Projects the four corners of the RTS camera's view onto a horizontal plane and stores them,
 * flattened to y = 0, in VertexArray for minimap use. Init must run first to cache the camera and
 * allocate the array; each UpdateCameraFrustrum call then overwrites the same four entries.
 */
using UnityEngine;

public class MiniMapCameraFrustum : MonoBehaviour
{
    private Vector3[] _VertexArray;

    private RtsCamera _RtsCamera;
    private Camera _Camera;

    // ================================
    public Vector3[] VertexArray { get { return _VertexArray; } }

    public void Init(RtsCamera RtsCamera, Camera MiniMapCamera, float frustumPosY)
    {
        _RtsCamera = RtsCamera;
        _Camera = _RtsCamera.GetComponent<Camera>();

        _VertexArray = new Vector3[4];
    }

    public void UpdateCameraFrustrum()
    {
        // The plane lies at y = -currentHeight and rays start at the origin, so each hit sits as
        // far below the origin as the ground lies below the camera; adding the camera's x and z
        // afterwards moves the point under the real camera.
        Plane plane = new Plane(Vector3.up, Vector3.down * _RtsCamera.currentHeight);
        Ray ray = new Ray();
        ray.origin = Vector3.zero;

        // Calculate world space coordinates of several points on projection space and minimap rect check
        float fov = _Camera.fieldOfView;
        float aspect = _Camera.aspect;
        float phi = fov * 0.5f * Mathf.Deg2Rad;
        // Half-angle tangents give the corner directions in camera space; for fov 60 and aspect
        // 16/9, phi is 30 degrees, vertTan is about 0.577 and horizTan about 1.026.
        float horizTan = Mathf.Tan(phi) * aspect;
        float vertTan = horizTan / aspect;
        Transform cameraTransform = _Camera.transform;

        float distance;
        ray.direction = cameraTransform.TransformDirection((new Vector3(-horizTan, -vertTan, 1)).normalized);
        plane.Raycast(ray, out distance);
        _VertexArray[0] = ray.direction * distance + ray.origin;
        _VertexArray[0].x += _Camera.transform.position.x;
        _VertexArray[0].y = 0;
        _VertexArray[0].z += _Camera.transform.position.z;

        ray.direction = cameraTransform.TransformDirection((new Vector3(horizTan, -vertTan, 1)).normalized);
        plane.Raycast(ray, out distance);
        _VertexArray[1] = ray.direction * distance + ray.origin;
        _VertexArray[1].x += _Camera.transform.position.x;
        _VertexArray[1].y = 0;
        _VertexArray[1].z += _Camera.transform.position.z;

        // Index 3 gets the top-left corner and index 2 the top-right, so indices 0 to 3 run around
        // the quad: bottom-left, bottom-right, top-right, top-left.
        ray.direction = cameraTransform.TransformDirection((new Vector3(-horizTan, vertTan, 1)).normalized);
        plane.Raycast(ray, out distance);
        _VertexArray[3] = ray.direction * distance + ray.origin;
        _VertexArray[3].x += _Camera.transform.position.x;
        _VertexArray[3].y = 0;
        _VertexArray[3].z += _Camera.transform.position.z;

        ray.direction = cameraTransform.TransformDirection((new Vector3(horizTan, vertTan, 1)).normalized);
        plane.Raycast(ray, out distance);
        _VertexArray[2] = ray.direction * distance + ray.origin;
        _VertexArray[2].x += _Camera.transform.position.x;
        _VertexArray[2].y = 0;
        _VertexArray[2].z += _Camera.transform.position.z;
    }

}
