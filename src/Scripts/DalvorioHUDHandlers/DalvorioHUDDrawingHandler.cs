/*
 * Lets the user draw lines onto surfaces hit by the HUD's raycasts and keeps each finished stroke
 * as a DalvorioHUDMarkupDrawing. Key or motion-controller input calls StartDrawing and
 * StopDrawing. Between those calls, each OnRaycastResult accepts a hit only if it is far enough
 * from the previous one, fills in extra hits by recursive midpoint raycasts where the surface
 * bends, lifts the points along their normals and extrudes them into a two-sided ribbon in the
 * current Mesh. Strokes with more than one point go into m_markupDrawings under a shared
 * container; others are destroyed.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class DalvorioHUDDrawingHandler : DalvorioHUDManager.RaycastHandler {

	private const string INPUT_BUTTON_DRAW = "[M] HUD - Draw";
	private const string INPUT_BUTTON_UNDO_DRAWING = "[M] HUD - Undo Drawing";
	private const string INPUT_BUTTON_SHOW_OR_HIDE_DRAWINGS = "[M] HUD - Show/Hide Drawings";
	/// <summary>
	/// Checked once per accepted raycast, before geometry is added, and one raycast can add up to 2
	/// × 2^m_maxSplitIterations vertices (64 with the default 5), so a mesh may end slightly above
	/// this count.
	/// </summary>
	private const int MAX_VERTICES_PER_MESH = 60000;
	
	[Tooltip("Half the line's thickness")]
	public float m_lineHalfWidth = 0.01f;

	[Tooltip("How far the line will hover above the surface it was drawn on")]
	public float m_surfaceOffset = 0.001f;

	[Tooltip("The minimum distance between points (as a function of distance from the user) required to draw a new segment")]
	public float m_minDrawDistancePerMeter = 0.001f;

	[Tooltip("The ideal maximum length of line segments when doing splitting/interpolation (squared)")]
	public float m_splitLengthSqr = 2.5E-5f;

	[Tooltip("The magnitude of change, along a normal vector, required to trigger splitting the segment into smaller pieces (squared)")]
	public float m_splitThresholdSqr = 1E-6f;

	[Tooltip("The max number of recursive segment splitting iterations")]
	public int m_maxSplitIterations = 5;

	public Material m_lineMaterial;

	[HideInInspector]
	public bool m_isDrawing = false;

	[HideInInspector]
	public List<DalvorioHUDMarkupDrawing> m_markupDrawings = new List<DalvorioHUDMarkupDrawing>();

	#region Cached variables

	// Full point/normal lists for the current line
	private List<Vector3> m_currentPoints = new List<Vector3>();
	/// <summary>
	/// Both lists share indices and hold the unlifted surface points; StopDrawing copies them into
	/// the drawing.
	/// </summary>
	private List<Vector3> m_currentNormals = new List<Vector3>();

	// Points/normals for the current segment
	private List<Vector3> m_segmentPoints = new List<Vector3>();
	/// <summary>
	/// Rebuilt on each accepted hit: index 0 is the previous point, followed by any midpoint hits
	/// and then the new point.
	/// </summary>
	private List<Vector3> m_segmentNormals = new List<Vector3>();

	// Graphics/mesh data
	private int[] m_currentIndices;
	/// <summary>
	/// Mirror the current mesh's data; the last two vertices are the end edge of the newest
	/// segment, which the next segment reuses.
	/// </summary>
	private Vector3[] m_currentVertices;
	private Mesh m_currentMesh;
	private DalvorioHUDMarkupDrawing m_currentDrawing;
	private Transform m_containerObject;

	// Raycast state
	private bool m_needsFirstPoint;
	/// <summary>
	/// Last accepted hit, unlifted; its ray is kept so AddRaycastPoint can aim midpoint rays
	/// between it and the next ray.
	/// </summary>
	private Vector3 m_previousPoint;
	private Vector3 m_previousNormal;
	private Ray m_previousRay;
	#endregion
	
	public override void OnHandleKeyInput() {
		if(!enabled) {
			return;
		}
		var controlMode = m_hudManager.m_controlMode;
		if((DalvorioHUDManager.ControlMode.Mouse == controlMode) || (DalvorioHUDManager.ControlMode.Look == controlMode)) {
			bool isMouseDown = Input.GetButton(INPUT_BUTTON_DRAW);
			if(Input.GetButtonDown(INPUT_BUTTON_DRAW)) {
				StartDrawing(false);
			} else if((m_isDrawing && !isMouseDown) || Input.GetButtonUp(INPUT_BUTTON_DRAW)) {
				StopDrawing();
			}
		}

		if(Input.GetButtonDown(INPUT_BUTTON_UNDO_DRAWING)) {
			RemoveLastDrawing();
		}

		if(Input.GetButtonDown(INPUT_BUTTON_SHOW_OR_HIDE_DRAWINGS)) {
			ToggleVisibility();
		}
	}

	public override void OnHandlerMotionControllerInput (DalvorioHUDMotionController motionController) {
		if(!enabled) {
			return;
		}
		if(motionController.GetDrawButtonDown()) {
			StartDrawing(false);
		} else if((m_isDrawing && !motionController.GetDrawButton()) || motionController.GetDrawButtonUp()) {
			StopDrawing();
		}
		if(motionController.GetUndoDrawingButtonDown()) {
			RemoveLastDrawing();
		}
	}

	/// <summary>
	/// Resets the per-stroke buffers and creates a new drawing with its first mesh. The empty
	/// arrays make the first segment build a full four-vertex quad, and m_needsFirstPoint makes the
	/// next hit the start point. useFarPlane only chooses between SetFarPlane and ClearFarPlane on
	/// the manager.
	/// </summary>
	public void StartDrawing(bool useFarPlane) {
		if(useFarPlane) {
			m_hudManager.SetFarPlane();
		} else {
			m_hudManager.ClearFarPlane();
		}
		m_currentPoints.Clear();
		m_currentNormals.Clear();
		m_currentVertices = new Vector3[0];
		m_currentIndices = new int[0];
		m_needsFirstPoint = true;
		m_isDrawing = true;
		m_currentDrawing = CreateMarkupDrawing();
		m_currentMesh = CreateMarkupMesh(m_currentDrawing);
	}

	public void StopDrawing() {
		if(!m_isDrawing) {
			return;
		}
		m_hudManager.ClearFarPlane();
		m_isDrawing = false;
		// One point or none forms no segment, so that drawing's GameObject and its mesh children
		// are destroyed instead of kept.
		if(m_currentPoints.Count > 1) {
			m_currentDrawing.m_lineWidth = m_lineHalfWidth * 2.0f;
			m_currentDrawing.m_material = m_lineMaterial;
			// Copied because the next StartDrawing clears and refills these lists.
			m_currentDrawing.m_points = CopyList(m_currentPoints);
			m_currentDrawing.m_normals = CopyList(m_currentNormals);
			m_markupDrawings.Add(m_currentDrawing);
		} else {
			Destroy(m_currentDrawing.gameObject);
		}
		m_currentDrawing = null;
		m_currentMesh = null;
	}

	public void RemoveLastDrawing() {
		if(0 == m_markupDrawings.Count) {
			return;
		}
		var index = m_markupDrawings.Count - 1;
		var drawing = m_markupDrawings[index];
		m_markupDrawings.RemoveAt(index);
		Destroy(drawing.gameObject);
	}

	public void ToggleVisibility() {
		if(null == m_containerObject) {
			return;
		}
		m_containerObject.gameObject.SetActive(!m_containerObject.gameObject.activeSelf);
	}

	#region internal

	private List<T> CopyList<T>(List<T> list) {
		var copy = new List<T>();
		for(int i = 0, iEnd = list.Count; i < iEnd; i++) {
			copy.Add(list[i]);
		}
		return copy;
	}

	/// <summary>
	/// The container sits at the origin with identity rotation, and drawings and meshes are
	/// parented with worldPositionStays false, so their transforms stay identity and hit points
	/// used as vertices render where they were hit.
	/// </summary>
	private Transform GetContainerObject() {
		if(null != m_containerObject) {
			return m_containerObject;
		}
		var containerObj = new GameObject("Markup Drawings");
		m_containerObject = containerObj.transform;
		m_containerObject.position = Vector3.zero;
		m_containerObject.rotation = Quaternion.identity;
		return m_containerObject;
	}

	private DalvorioHUDMarkupDrawing CreateMarkupDrawing() {
		var drawingObj = new GameObject("Markup Drawing");
		var drawingTform = drawingObj.transform;
		drawingTform.SetParent(GetContainerObject(), false);
		return drawingObj.AddComponent<DalvorioHUDMarkupDrawing>();
	}

	private Mesh CreateMarkupMesh(DalvorioHUDMarkupDrawing parentDrawing) {
		var meshObj = new GameObject("Markup Mesh");
		meshObj.transform.SetParent(parentDrawing.transform, false);
		var meshFilter = meshObj.AddComponent<MeshFilter>();
		var mesh = new Mesh();
		meshFilter.sharedMesh = mesh;
		var meshRenderer = meshObj.AddComponent<MeshRenderer>();
		meshRenderer.material = m_lineMaterial;
		return mesh;
	}

	/// <summary>
	/// Extrudes one segment into a quad of width 2 × m_lineHalfWidth and appends it to the current
	/// mesh. A mesh's first segment adds four vertices; later ones add two at the end point and
	/// join the previous end edge. Each quad gets twelve indices, with its two triangles in both
	/// windings, so it shows from either side.
	/// </summary>
	private void AddLineSegment(Vector3 startPoint, Vector3 startNormal, Vector3 endPoint, Vector3 endNormal) {
		int originalVertexCount = m_currentVertices.Length;
		int originalIndexCount = m_currentIndices.Length;
		bool subsequentSegment = originalVertexCount > 0;

		m_currentVertices = ResizeArray(m_currentVertices, originalVertexCount + (subsequentSegment ? 2 : 4));
		
		// Add indices for four triangles (both faces of the quad)
		m_currentIndices = ResizeArray(m_currentIndices, originalIndexCount + 12);

		// The cross product of the averaged normal and the segment direction lies along the
		// surface, perpendicular to the line, so the ribbon lies flat on the surface.
		Vector3 averageNormal = (startNormal + endNormal).normalized;
		Vector3 extrusionDir = Vector3.Cross(averageNormal, endPoint - startPoint);
		extrusionDir.Normalize();

		if(subsequentSegment) {
			m_currentVertices[originalVertexCount]			= endPoint + extrusionDir * m_lineHalfWidth;
			m_currentVertices[originalVertexCount + 1]		= endPoint + extrusionDir * -m_lineHalfWidth;

			// Example: with 4 existing vertices the new ones are 4 and 5, and the triangles are
			// (2,3,4), (3,5,4) and their reversals (2,4,3), (3,4,5).
			m_currentIndices[originalIndexCount]			= originalVertexCount - 2;
			m_currentIndices[originalIndexCount + 1]		= originalVertexCount - 1;
			m_currentIndices[originalIndexCount + 2]		= originalVertexCount + 0;

			m_currentIndices[originalIndexCount + 3]		= originalVertexCount - 1;
			m_currentIndices[originalIndexCount + 4]		= originalVertexCount + 1;
			m_currentIndices[originalIndexCount + 5]		= originalVertexCount + 0;

			m_currentIndices[originalIndexCount + 6]		= originalVertexCount - 2;
			m_currentIndices[originalIndexCount + 7]		= originalVertexCount + 0;
			m_currentIndices[originalIndexCount + 8]		= originalVertexCount - 1;

			m_currentIndices[originalIndexCount + 9]		= originalVertexCount - 1;
			m_currentIndices[originalIndexCount + 10]		= originalVertexCount + 0;
			m_currentIndices[originalIndexCount + 11]		= originalVertexCount + 1;
		} else {
			m_currentVertices[originalVertexCount]			= startPoint + extrusionDir * m_lineHalfWidth;
			m_currentVertices[originalVertexCount + 1]		= startPoint + extrusionDir * -m_lineHalfWidth;
			m_currentVertices[originalVertexCount + 2]		= endPoint + extrusionDir * m_lineHalfWidth;
			m_currentVertices[originalVertexCount + 3]		= endPoint + extrusionDir * -m_lineHalfWidth;

			m_currentIndices[originalIndexCount]			= originalVertexCount + 0;
			m_currentIndices[originalIndexCount + 1]		= originalVertexCount + 1;
			m_currentIndices[originalIndexCount + 2]		= originalVertexCount + 2;

			m_currentIndices[originalIndexCount + 3]		= originalVertexCount + 1;
			m_currentIndices[originalIndexCount + 4]		= originalVertexCount + 3;
			m_currentIndices[originalIndexCount + 5]		= originalVertexCount + 2;

			m_currentIndices[originalIndexCount + 6]		= originalVertexCount + 0;
			m_currentIndices[originalIndexCount + 7]		= originalVertexCount + 2;
			m_currentIndices[originalIndexCount + 8]		= originalVertexCount + 1;

			m_currentIndices[originalIndexCount + 9]		= originalVertexCount + 1;
			m_currentIndices[originalIndexCount + 10]		= originalVertexCount + 2;
			m_currentIndices[originalIndexCount + 11]		= originalVertexCount + 3;
		}

		// Vertices are assigned before triangles because Unity rejects triangle indices beyond the
		// current vertex count.
		m_currentMesh.vertices = m_currentVertices;
		m_currentMesh.triangles = m_currentIndices;
	}

	private void AddLineSegments(List<Vector3> points, List<Vector3> normals) {
		for(int i = 0, iEnd = points.Count - 1; i < iEnd; i++) {
			AddLineSegment(points[i], normals[i], points[i + 1], normals[i + 1]);
		}
	}

	private T[] ResizeArray<T>(T[] existingArray, int newSize) {
		var newArray = new T[newSize];
		for(int i = 0, iEnd = existingArray.Length; i < iEnd; i++) {
			newArray[i] = existingArray[i];
		}
		return newArray;
	}

	public override void OnRaycastResult(bool hitFound, DalvorioHUDManager.DalvorioHUDHitInfo hitInfo, Ray ray) {
		if(!m_isDrawing) {
			return;
		}

		if(!hitFound) {
			return;
		}

		var currentPoint = hitInfo.GetPoint();
		var currentNormal = hitInfo.GetNormal();
		if(m_needsFirstPoint) {
			m_needsFirstPoint = false;
			m_previousPoint = currentPoint;
			m_previousNormal = currentNormal;
			m_previousRay = ray;
			m_currentPoints.Add(currentPoint);
			m_currentNormals.Add(currentNormal);
			return;
		}

		// Ensure the new point is a sufficient distance from the previous one
		var minDrawDistance = m_minDrawDistancePerMeter * hitInfo.GetDistance();
		minDrawDistance = minDrawDistance * minDrawDistance;
		var delta = currentPoint - m_previousPoint;
		if(delta.sqrMagnitude < minDrawDistance) {
			return;
		}

		// Begin a new mesh if the current one is too big
		if(m_currentVertices.Length > MAX_VERTICES_PER_MESH) {
			StartSiblingMesh();
		}

		// Add raycast points to the current segment (we will add any intermediate hit points as well)
		m_segmentPoints.Clear();
		m_segmentNormals.Clear();
		m_segmentPoints.Add(m_previousPoint);
		m_segmentNormals.Add(m_previousNormal);
		// Passes true because the current point is a real hit; the recursion appends any midpoint
		// hits and then this point to m_segmentPoints.
		AddRaycastPoint(m_previousPoint, m_previousNormal, m_previousRay,
						currentPoint, currentNormal, ray,
						true, m_splitLengthSqr, m_maxSplitIterations);

		// Add segment points to our aggregated list
		for(int i = 1, iEnd = m_segmentPoints.Count; i < iEnd; i++) {
			m_currentPoints.Add(m_segmentPoints[i]);
			m_currentNormals.Add(m_segmentNormals[i]);
		}

		// Offset the line above the surface it's being drawn on
		for(int i = 0, iEnd = m_segmentPoints.Count; i < iEnd; i++) {
			m_segmentPoints[i] += m_segmentNormals[i] * m_surfaceOffset;
		}
		// Build the mesh/geometry for each segment
		AddLineSegments(m_segmentPoints, m_segmentNormals);

		m_previousPoint = currentPoint;
		m_previousNormal = currentNormal;
		m_previousRay = ray;
	}

	/// <summary>
	/// Swaps m_currentMesh for a fresh child mesh and keeps the old one. Seeding the arrays with
	/// the old end edge makes the next AddLineSegment treat itself as a continuation and build its
	/// quad from that edge.
	/// </summary>
	private void StartSiblingMesh() {
		int originalVertexCount = m_currentVertices.Length;
		m_currentMesh = CreateMarkupMesh(m_currentDrawing);
		m_currentVertices = new Vector3[] {
			m_currentVertices[originalVertexCount - 2],
			m_currentVertices[originalVertexCount - 1]
		};
		m_currentIndices = new int[0];
	}

	/// <summary>
	/// Recursively subdivides the span between two rays and appends valid end points to
	/// m_segmentPoints in stroke order, because the first half is fully processed before the
	/// second. maxDepth counts the remaining levels; at 0 the span is never split.
	/// </summary>
	private void AddRaycastPoint(Vector3 startPoint, Vector3 startNormal, Ray startRay,
								Vector3 endPoint, Vector3 endNormal, Ray endRay, bool endPointIsValid,
								float maxSquaredMagnitude, int maxDepth) {
		bool shouldInterpolate = (0 != maxDepth);
		if(shouldInterpolate && endPointIsValid) {
			var delta = endPoint - startPoint;
			var projectedDelta = Vector3.Project(delta, startNormal);

			// A valid span stops splitting when it is short enough or moves very little along the
			// start normal, which means the surface is roughly flat. A span with an invalid end
			// keeps splitting until depth runs out.
			if((projectedDelta.sqrMagnitude < m_splitThresholdSqr) ||
				(delta.sqrMagnitude <= maxSquaredMagnitude)) {
				shouldInterpolate = false;
			}
		}

		if(shouldInterpolate) {
			DalvorioHUDManager.DalvorioHUDHitInfo middleHit;
			// The midpoint ray blends the two rays' origins and directions; a miss marks the
			// midpoint invalid, and its zero point and normal are never appended.
			var middleRay = new Ray(Vector3.Lerp(startRay.origin, endRay.origin, 0.5f),
									Vector3.Lerp(startRay.direction, endRay.direction, 0.5f));
			var middleHitFound = m_hudManager.PhysicsRaycast(out middleHit, middleRay);
			var middlePoint = middleHitFound ? middleHit.GetPoint() : Vector3.zero;
			var middleNormal = middleHitFound ? middleHit.GetNormal() : Vector3.zero;
			AddRaycastPoint(startPoint, startNormal, startRay,
							middlePoint, middleNormal, middleRay, middleHitFound,
							maxSquaredMagnitude, maxDepth - 1);
			AddRaycastPoint(middlePoint, middleNormal, middleRay,
							endPoint, endNormal, endRay, endPointIsValid,
							maxSquaredMagnitude, maxDepth - 1);
		} else {
			if(endPointIsValid) {
				m_segmentPoints.Add(endPoint);
				m_segmentNormals.Add(endNormal);
			}
		}
	}
	
	void OnDisable() {
		StopDrawing();
	}

	#endregion
}
