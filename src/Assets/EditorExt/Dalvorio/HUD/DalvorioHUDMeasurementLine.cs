using UnityEngine;

public class DalvorioHUDMeasurementLine : MonoBehaviour
{
    public Camera m_camera;

    private DalvorioHUDMeasurementLabel m_label;
    [HideInInspector]
    public LineRenderer m_lineRenderer;
    public Vector3[] m_vertices = new Vector3[2];
    public Vector3[] m_normals = new Vector3[2];

    private float m_distance;
    private Vector3 m_midPoint;
    private Vector3 m_lastPosition;
    private Vector3[] m_worldCorners = new Vector3[4];

    private const float REPOSITIONING_DISTANCE_SQR = 9f;
    private bool m_currentlyPlacing;

    public void Initialize( Transform labelPrefab, Camera camera )
    {
        m_lineRenderer = gameObject.AddComponent<LineRenderer>();
        m_camera = camera;
        m_label = Object.Instantiate( labelPrefab ).GetComponent<DalvorioHUDMeasurementLabel>();
        m_distance = 0f;
        m_currentlyPlacing = true;

        m_label.transform.SetParent( transform );
        m_label.transform.position = new Vector3( transform.position.x, transform.position.y + 10000f, transform.position.z );
        m_lastPosition = m_label.transform.position;
    }

    public void FinishPlacing()
    {
        m_currentlyPlacing = false;
    }

    public void SetMaterial( Material material )
    {
        m_lineRenderer.material = material;
    }

    public void SetWidth( float startWidth, float endWidth )
    {
        m_lineRenderer.SetWidth( startWidth, endWidth );
    }

    public void SetPosition( int index, Vector3 vertex )
    {
        m_lineRenderer.SetPosition( index, vertex );
        m_vertices[index] = vertex;
        m_distance = Vector3.Distance( m_vertices[0], m_vertices[1] );
        m_midPoint = ( m_vertices[1] + m_vertices[0] ) / 2f;
        m_label.m_labelText.text = GetDistanceString( m_distance );
    }

    public void SetNormal( int index, Vector3 normal )
    {
        m_normals[index] = normal;
    }

    private string GetDistanceString( float meters )
    {
        return meters.ToString( "F3" ) + "m";
    }

    private void Update()
    {
        UpdateLabelPosition();
    }


    private void UpdateLabelPosition()
    {
        //label position
        if (m_currentlyPlacing || ( m_camera.transform.position - m_label.transform.position ).sqrMagnitude > REPOSITIONING_DISTANCE_SQR)
        {
            m_lastPosition = ClosestPointOnLineWithBuffer( m_vertices[0], m_vertices[1], m_camera.transform.position, 1f );
        }

        m_label.transform.position = m_lastPosition;

        //label rotation - make it point directly at the camera's near clipping lane so it doesnt look squished
        Vector3 eulerAngles = Quaternion.LookRotation( -m_camera.transform.forward ).eulerAngles;
        m_label.transform.rotation = Quaternion.Euler( eulerAngles.x, eulerAngles.y, 0 );

        PositionWithRaycasts();
    }

    public static Vector3 ClosestPointOnLineWithBuffer( Vector3 linePointA, Vector3 linePointB, Vector3 point, float buffer )
    {
        Vector3 vector = point - linePointA;
        Vector3 normalized = ( linePointB - linePointA ).normalized;
        float max = Vector3.Distance( linePointA, linePointB );

        float num;
        if (buffer * 2f >= max)
        {
            num = max / 2f;
        }
        else
        {
            num = Mathf.Clamp( Vector3.Dot( normalized, vector ), buffer, max - buffer );
        }
        return linePointA + normalized * num;
    }

    private void PositionWithRaycasts()
    {
        m_label.m_bounds.GetWorldCorners( m_worldCorners );
        Vector3 from = ( m_worldCorners[0] + m_worldCorners[1] ) / 2f;
        Vector3 to = ( m_worldCorners[2] + m_worldCorners[3] ) / 2f;
        Vector3 from2 = ( m_worldCorners[1] + m_worldCorners[2] ) / 2f;
        Vector3 to2 = ( m_worldCorners[0] + m_worldCorners[3] ) / 2f;

        Vector3 newPos = m_label.transform.position;

        newPos += RaycastShift( to, from, m_label.m_bounds.right, m_midPoint, m_normals, Vector3.Distance( from, to ) );
        newPos += RaycastShift( from2, to2, m_label.m_bounds.up, m_midPoint, m_normals, Vector3.Distance( from2, to2 ) );

        m_label.transform.position = newPos;
    }

    private Vector3 RaycastShift( Vector3 positivePoint, Vector3 negativePoint, Vector3 shiftDir, Vector3 midPoint, Vector3[] normals, float minDistance )
    {
        float num = 0f;
        float num2 = 0f;
        RaycastHit raycastHit;

        if (Physics.Raycast( negativePoint, shiftDir, out raycastHit, minDistance ))
        {
            num2 = minDistance - raycastHit.distance;
        }

        if (Physics.Raycast( positivePoint, -shiftDir, out raycastHit, minDistance ))
        {
            num = minDistance - raycastHit.distance;
        }

        Vector3 v = Vector3.zero;

        if (num2 > 0f && num > 0f)
        {
            float sqrMagnitude = ( midPoint - negativePoint ).sqrMagnitude;
            float sqrMagnitude2 = ( midPoint - positivePoint ).sqrMagnitude;

            if (Mathf.Abs( sqrMagnitude - sqrMagnitude2 ) > 0.001f)
            {
                v += ( ( sqrMagnitude < sqrMagnitude2 ) ? ( num2 * -shiftDir ) : ( num * shiftDir ) );
            }
            else
            {
                Vector3 v2 = ( normals[0] + normals[1] ) / 2f;

                if (Vector3.Angle( shiftDir, v2 ) <= 90f)
                {
                    v += num * shiftDir;
                }
                else
                {
                    v += num2 * -shiftDir;
                }
            }
        }
        else if (num2 > 0f)
        {
            v += num2 * -shiftDir;
        }
        else if (num > 0f)
        {
            v += num * shiftDir;
        }

        return v;
    }
}
