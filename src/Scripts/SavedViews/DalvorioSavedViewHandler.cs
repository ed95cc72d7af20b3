/*
 * Awake records the camera's starting projection, orthographic size and field of view, and this
 * record is what a camera-reset broadcast restores. While enabled, the handler listens to two
 * events on DalvorioSceneManager.Instance. On a view change it reads the manager's LastSavedView
 * and copies position, rotation and camera settings onto whichever target fields are assigned. The
 * hooks are virtual, so subclasses can add behaviour or replace it.
 */
using UnityEngine;

/// <summary>
/// Listens for the scene manager's saved view broadcasts and executes any transform changes or other behaviors.
/// </summary>
public class DalvorioSavedViewHandler : MonoBehaviour {

    [Tooltip("If set, this transform will be moved to the saved view's position")]
    public Transform m_positionTransform;

    [Tooltip("If set, this transform will be rotated to the saved view's rotation")]
    public Transform m_rotationTransform;

    [Tooltip("If set, this camera's field of view and projection will match the saved view's camera (if there is one)")]
    public Camera m_camera;

    /// <summary>
    /// Set only when Awake finds a camera, so a camera assigned later is never reset.
    /// </summary>
    protected bool m_hasOriginalCameraSettings;
    protected bool m_orthographic;
    protected float m_orthographicSize;
    protected float m_fieldOfView;

    protected virtual void Awake() {
        if (null == m_camera) {
            return;
        }

        m_hasOriginalCameraSettings = true;
        m_orthographic = m_camera.orthographic;
        m_orthographicSize = m_camera.orthographicSize;
        m_fieldOfView = m_camera.fieldOfView;
    }

    protected virtual void OnEnable() {
        // If no scene manager exists at enable time, no listeners are added and this handler
        // ignores all broadcasts until it is enabled again.
        DalvorioSceneManager dalvorioSceneManager = DalvorioSceneManager.Instance;
        if (null == dalvorioSceneManager) {
            return;
        }

        dalvorioSceneManager.OnSavedViewChanged.AddListener(OnSavedViewChanged);
        dalvorioSceneManager.OnSavedViewCameraReset.AddListener(OnSavedViewCameraReset);
    }

    protected virtual void OnDisable() {
        DalvorioSceneManager dalvorioSceneManager = DalvorioSceneManager.Instance;
        if (null == dalvorioSceneManager) {
            return;
        }

        dalvorioSceneManager.OnSavedViewChanged.RemoveListener(OnSavedViewChanged);
        dalvorioSceneManager.OnSavedViewCameraReset.RemoveListener(OnSavedViewCameraReset);
    }

    protected virtual void OnSavedViewChanged() {
        // The view is read from the manager at the moment the event fires.
        SwitchToView(DalvorioSceneManager.Instance.LastSavedView);
    }

    protected virtual void OnSavedViewCameraReset() {
        ResetCameraSettings();
    }

    protected void SwitchToView(Transform savedView) {
        if (null == savedView) {
            return;
        }

        if (null != m_positionTransform) {
            m_positionTransform.position = savedView.position;
        }

        if (null != m_rotationTransform) {
            m_rotationTransform.rotation = savedView.rotation;
        }

        if (null != m_camera) {
            // The saved view's projection is applied only if the saved view's transform carries a
            // Camera; otherwise the current camera settings stay.
            Camera savedCamera = savedView.GetComponent<Camera>();
            if (null != savedCamera) {
                // All three values are copied whatever the projection, so a later switch between
                // orthographic and perspective keeps matching values.
                m_camera.fieldOfView = savedCamera.fieldOfView;
                m_camera.orthographic = savedCamera.orthographic;
                m_camera.orthographicSize = savedCamera.orthographicSize;
            }
        }
    }

    protected void ResetCameraSettings() {
        // Without a snapshot from Awake there is nothing to restore.
        if (!m_hasOriginalCameraSettings || null == m_camera) {
            return;
        }

        m_camera.orthographic = m_orthographic;
        m_camera.orthographicSize = m_orthographicSize;
        m_camera.fieldOfView = m_fieldOfView;
    }
}
