/*
 * Draws one measurement as a two-point LineRenderer with a text label giving its length, and is
 * driven by the measurement handler through Initialize, SetPosition, SetNormal and FinishPlacing.
 * Each SetPosition call updates the renderer, the cached vertices, the length, the midpoint and
 * the label text. Every frame the label is moved to the point on the line nearest the camera and
 * turned to face the camera, then shifted using short raycasts along its own axes so it clears
 * nearby geometry. While the line is being placed the label follows the camera all the time; once
 * placing is finished it only moves when the camera is more than 3 units from it.
 */
using UnityEngine;

public class DalvorioHUDMeasurementLine : MonoBehaviour
{
    public Camera m_camera;

    private DalvorioHUDMeasurementLabel m_label;
    [HideInInspector]
    public LineRenderer m_lineRenderer;
    /// <summary>
    /// Only indices 0 and 1 exist; SetPosition and SetNormal index these arrays directly.
    /// </summary>
    public Vector3[] m_vertices = new Vector3[2];
    public Vector3[] m_normals = new Vector3[2];

    private float m_distance;
    private Vector3 m_midPoint;
    private Vector3 m_lastPosition;
    private Vector3[] m_worldCorners = new Vector3[4];

    /// <summary>
    /// Squared distance, so 9 means the label moves again once the camera is more than 3 units from
    /// it.
    /// </summary>
    private const float REPOSITIONING_DISTANCE_SQR = 9f;
    private bool m_currentlyPlacing;

    public void Initialize( Transform labelPrefab, Camera camera )
    {
        m_lineRenderer = gameObject.AddComponent<LineRenderer>();
        m_camera = camera;
        m_label = Object.Instantiate( labelPrefab ).GetComponent<DalvorioHUDMeasurementLabel>();
        m_distance = 0f;
        // A new line starts in placing mode, so its label tracks the camera from the first frame.
        m_currentlyPlacing = true;

        m_label.transform.SetParent( transform );
        // The label starts 10000 units above the line; the first Update moves it because placing
        // is true.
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
        // Length and midpoint are recomputed on every vertex change; vertices (0,0,0) and (3,4,0)
        // give 5 and the label reads 5.000m.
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
        // Three decimal places, so 1.23456 becomes "1.235m".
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
            // Keeps the label at least 1 unit in from each end of the line; otherwise it sticks to
            // m_lastPosition.
            m_lastPosition = ClosestPointOnLineWithBuffer( m_vertices[0], m_vertices[1], m_camera.transform.position, 1f );
        }

        m_label.transform.position = m_lastPosition;

        //label rotation - make it point directly at the camera's near clipping lane so it doesnt look squished
        Vector3 eulerAngles = Quaternion.LookRotation( -m_camera.transform.forward ).eulerAngles;
        // Roll is dropped so the label stays upright while facing along the camera's view
        // direction.
        m_label.transform.rotation = Quaternion.Euler( eulerAngles.x, eulerAngles.y, 0 );

        // The raycast shift is applied to the position restored from m_lastPosition each frame, so
        // shifts from earlier frames do not build up.
        PositionWithRaycasts();
    }

    /// <summary>
    /// Projects the point onto the segment and clamps the result to stay buffer away from each end.
    /// With A=(0,0,0), B=(10,0,0), point (0.3,5,0) and buffer 1, the dot product 0.3 is clamped to
    /// 1, giving (1,0,0).
    /// </summary>
    public static Vector3 ClosestPointOnLineWithBuffer( Vector3 linePointA, Vector3 linePointB, Vector3 point, float buffer )
    {
        Vector3 toPoint = point - linePointA;
        Vector3 lineDirection = ( linePointB - linePointA ).normalized;
        float lineLength = Vector3.Distance( linePointA, linePointB );

        float distanceAlongLine;
        // A segment no longer than twice the buffer leaves no clamp range, so the midpoint is
        // used; a length of 1.5 with buffer 1 gives 0.75.
        if (buffer * 2f >= lineLength)
        {
            distanceAlongLine = lineLength / 2f;
        }
        else
        {
            distanceAlongLine = Mathf.Clamp( Vector3.Dot( lineDirection, toPoint ), buffer, lineLength - buffer );
        }
        return linePointA + lineDirection * distanceAlongLine;
    }

    private void PositionWithRaycasts()
    {
        // Unity fills the corners in the order bottom-left, top-left, top-right, bottom-right,
        // which the edge midpoints below depend on.
        m_label.m_bounds.GetWorldCorners( m_worldCorners );
        Vector3 leftEdgeMid = ( m_worldCorners[0] + m_worldCorners[1] ) / 2f;
        Vector3 rightEdgeMid = ( m_worldCorners[2] + m_worldCorners[3] ) / 2f;
        Vector3 topEdgeMid = ( m_worldCorners[1] + m_worldCorners[2] ) / 2f;
        Vector3 bottomEdgeMid = ( m_worldCorners[0] + m_worldCorners[3] ) / 2f;

        Vector3 newPos = m_label.transform.position;

        // The horizontal shift is computed first and the vertical one second, each probing across
        // the label's full width or height.
        newPos += RaycastShift( rightEdgeMid, leftEdgeMid, m_label.m_bounds.right, m_midPoint, m_normals, Vector3.Distance( leftEdgeMid, rightEdgeMid ) );
        newPos += RaycastShift( topEdgeMid, bottomEdgeMid, m_label.m_bounds.up, m_midPoint, m_normals, Vector3.Distance( topEdgeMid, bottomEdgeMid ) );

        m_label.transform.position = newPos;
    }

    /// <summary>
    /// Each ray runs from one edge toward the other over the label's span; a hit at distance d
    /// means geometry overlaps the label by minDistance minus d, so a span of 2 with a hit at 0.5
    /// gives a 1.5 shift.
    /// </summary>
    private Vector3 RaycastShift( Vector3 positivePoint, Vector3 negativePoint, Vector3 shiftDir, Vector3 midPoint, Vector3[] normals, float minDistance )
    {
        float positiveShift = 0f;
        float negativeShift = 0f;
        RaycastHit raycastHit;

        if (Physics.Raycast( negativePoint, shiftDir, out raycastHit, minDistance ))
        {
            negativeShift = minDistance - raycastHit.distance;
        }

        if (Physics.Raycast( positivePoint, -shiftDir, out raycastHit, minDistance ))
        {
            positiveShift = minDistance - raycastHit.distance;
        }

        Vector3 shift = Vector3.zero;

        // When both sides are blocked, the label moves toward whichever edge is nearer the line's
        // midpoint.
        if (negativeShift > 0f && positiveShift > 0f)
        {
            float negativeSqrDistance = ( midPoint - negativePoint ).sqrMagnitude;
            float positiveSqrDistance = ( midPoint - positivePoint ).sqrMagnitude;

            if (Mathf.Abs( negativeSqrDistance - positiveSqrDistance ) > 0.001f)
            {
                shift += ( ( negativeSqrDistance < positiveSqrDistance ) ? ( negativeShift * -shiftDir ) : ( positiveShift * shiftDir ) );
            }
            else
            {
                // If both edges are equally far from the midpoint, the side is picked by the
                // surface normals averaged over both ends: a shift direction within 90 degrees of
                // that average moves the label the positive way.
                Vector3 averageNormal = ( normals[0] + normals[1] ) / 2f;

                if (Vector3.Angle( shiftDir, averageNormal ) <= 90f)
                {
                    shift += positiveShift * shiftDir;
                }
                else
                {
                    shift += negativeShift * -shiftDir;
                }
            }
        }
        else if (negativeShift > 0f)
        {
            shift += negativeShift * -shiftDir;
        }
        else if (positiveShift > 0f)
        {
            shift += positiveShift * shiftDir;
        }

        return shift;
    }
}
