using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using Object=UnityEngine.Object;

namespace Dalvorio
{
	/// <summary>
	/// The visitors walk depth-first and descend under every child, so elements nested below
	/// non-element transforms are still reached.
	/// </summary>
	public static class DalvorioUtility
	{
		// given a GUIContent and width, returns a copy of the text that has been truncated to fit the width
		public static GUIContent TruncateLabel(GUIContent label, float width)
		{
			// make a copy that can be modified
			GUIContent resultLabel = new GUIContent(string.Empty);
			// GUI.skin is only available during GUI calls, so this must run from OnGUI.
			GUIStyle labelStyle = GUI.skin.label;
			float textActualWidth = labelStyle.CalcSize(label).x;
			// if the text already fits in the width, return the original
			if (textActualWidth <= width)
				return label;
			
			// otherwise, construct truncated text that does fit
			float charWidth = labelStyle.CalcSize(new GUIContent("a")).x;

			// Starting guess, using the width of "a" as an average character. Example: text 300
			// wide, limit 200 and "a" 10 wide start at 10 characters, which then grow or shrink
			// one at a time. No ellipsis is added.
			int numChars = Math.Min((int) ((textActualWidth - width) / charWidth), label.text.Length);
			int labelLength = label.text.Length;
			resultLabel.text = label.text.Substring(0, numChars);
			
			// check the width of the label text
			float resultTextWidth = labelStyle.CalcSize(resultLabel).x;

			// if we don't have enough text, we need to add more characters
			if (resultTextWidth < width)
			{
				// Grows the prefix until it reaches or passes the width, then returns the prefix
				// just before that step.
				string prevResult = resultLabel.text;
				while (resultTextWidth < width)
				{
					// Running out of characters means the whole text is used, so the original
					// label is returned.
					if (numChars >= labelLength)
						return label;   // we can't add more characters to match the width
					
					prevResult = resultLabel.text;
					resultLabel.text = label.text.Substring(0, ++numChars);
					resultTextWidth = labelStyle.CalcSize(resultLabel).x;
				}
				
				// return the result just under the width
				resultLabel.text = prevResult;
				return resultLabel;
			}
			// otherwise, we need to remove some characters
			else
			{
				string prevResult = resultLabel.text;
				// Shrinks the prefix until it fits. If a single character still does not fit, the
				// result is an empty label.
				while (resultTextWidth > width)
				{
					if (numChars <= 1)
						return new GUIContent(string.Empty);

					prevResult = resultLabel.text;
					resultLabel.text = label.text.Substring(0, --numChars);
					resultTextWidth = labelStyle.CalcSize(resultLabel).x;
				}
				
				return resultLabel;
			}
		}
		
		public static void SetElementsActive(DalvorioFileProxy fileProxy, DalvorioCriteriaList criteriaList, bool active)
		{
			// The active flag travels through the data argument and is unboxed for each element.
			Action<GameObject, object> setActiveDelegate = (gameObj, dataObj) => gameObj.SetActive( (bool) dataObj);
			
			VisitElements( fileProxy.transform, false, criteriaList, setActiveDelegate, active);
		}
		
		/// <summary>
		/// Visits the root only when visitRoot is set, then every matching descendant. A null
		/// criteria list visits nothing.
		/// </summary>
		public static void VisitElements(Transform rootTransform, bool visitRoot, DalvorioCriteriaList criteriaList,
		                                 Action<GameObject, object> visitorFunction, object data)
		{
			if (criteriaList == null)
				return;
		
			if (visitRoot)
			{
				IDalvorioElementInfo rootInfo = rootTransform.GetComponent<IDalvorioElementInfo>();
				if (rootInfo != null)
				{
					// function returns true if root element matches criteria
					if (criteriaList.MatchElement(rootInfo))
					{
						GameObject rootObj = GetGameObjectFromElementInfo(rootInfo);
						if (null != rootObj)
							visitorFunction(rootObj, data);
					}
				}
			}
			
			VisitElementChildren(rootTransform, criteriaList, visitorFunction, data);
		}
		
		// recursive function to visit Element children
		// (NOTE: DOES NOT VISIT THE ELEMENT PARENT!)
		private static void VisitElementChildren(Transform parentTransform, DalvorioCriteriaList criteriaList,
		                                         Action<GameObject, object> visitorFunction, object data)
		{
			// Recursion continues below every child, matched or not.
			for ( int childIndex = 0, numChildren = parentTransform.childCount ; childIndex < numChildren ; ++childIndex )
			{
				Transform childTransform = parentTransform.GetChild(childIndex);
				IDalvorioElementInfo elementInfo = childTransform.GetComponent<IDalvorioElementInfo>();
				
				// if this child transform is an Element, try to visit it
				if (elementInfo != null && criteriaList.MatchElement(elementInfo))
				{
					GameObject elementObj = GetGameObjectFromElementInfo(elementInfo);
					if (null != elementObj)
						visitorFunction(elementObj, data);
				}
				// visit any descendants of this child transform
				// (we might need to visit them only if they match the criteria; for now, just visit them all)
				VisitElementChildren(childTransform, criteriaList, visitorFunction, data);
			}
		}
		
		/// <summary>
		/// The visitor gets the index of each matching criteria list. With firstMatchOnly, only the
		/// lowest matching index is reported for each element.
		/// </summary>
		public static void VisitElements(Transform rootTransform, bool visitRoot, List<DalvorioCriteriaList> criteriaLists,
		                                 Action<GameObject, int, object> visitorFunction, bool firstMatchOnly, object data)
		{
			if (criteriaLists == null)
				return;
			
			// visit the root transform if indicated
			if (visitRoot)
			{
				IDalvorioElementInfo rootInfo = rootTransform.GetComponent<IDalvorioElementInfo>();
				// might not be a valid element
				if (rootInfo != null)
				{
					// check for a match with the specified criteria list(s)
					for (int criteriaIndex = 0, numCriteria = criteriaLists.Count; criteriaIndex < numCriteria; ++criteriaIndex)
					{
						DalvorioCriteriaList criteriaList = criteriaLists[criteriaIndex];
						if (criteriaList.MatchElement(rootInfo))
						{
							GameObject rootObj = GetGameObjectFromElementInfo(rootInfo);
							if (null != rootObj)
							{
								visitorFunction(rootObj, criteriaIndex, data);
								// The loop breaks only after an actual visit, so a match with no
								// GameObject lets later lists be tried.
								if (firstMatchOnly)
									break;
							}
						}
					}
				}
			}
			
			VisitElementChildren(rootTransform, criteriaLists, visitorFunction, firstMatchOnly, data);
		}
		
		// recursive function to visit Element children
		// (NOTE: DOES NOT VISIT THE ELEMENT PARENT!)
		private static void VisitElementChildren(Transform parentTransform, List<DalvorioCriteriaList> criteriaLists,
		                                         Action<GameObject, int, object> visitorFunction, bool firstMatchOnly, object data)
		{
			for ( int childIndex = 0, numChildren = parentTransform.childCount ; childIndex < numChildren ; ++childIndex )
			{
				Transform childTransform = parentTransform.GetChild( childIndex);
				IDalvorioElementInfo elementInfo = childTransform.GetComponent<IDalvorioElementInfo>();
				
				// if this child transform is an Element, try to visit it
				if (elementInfo != null)
				{
					// check for a match with the specified criteria list(s)
					for (int criteriaIndex = 0, numCriteria = criteriaLists.Count; criteriaIndex < numCriteria; ++criteriaIndex)
					{
						DalvorioCriteriaList criteriaList = criteriaLists[criteriaIndex];
						if (criteriaList.MatchElement(elementInfo))
						{
							GameObject elementObj = GetGameObjectFromElementInfo(elementInfo);
							if (null != elementObj)
							{
								visitorFunction(elementObj, criteriaIndex, data);
								if (firstMatchOnly)
									break;
							}
						}
					}
				}
				// visit any descendants of this child transform
				// (we might need to visit them only if they match the criteria; for now, just visit them all)
				VisitElementChildren(childTransform, criteriaLists, visitorFunction, firstMatchOnly, data);
			}
		}
		
		// helper function to retrieve the game object (being careful to check the object is valid if the mono script is not)
		public static GameObject GetGameObjectFromElementInfo( IDalvorioElementInfo elementInfo)
		{
			// retrieve the game object associated with the element info (though careful of null mono behavior)
			MonoBehaviour monoBehavior = elementInfo as MonoBehaviour;
			// Unity's == treats a destroyed component as null, so a destroyed info yields no
			// object.
			if (null == monoBehavior)
				return null;
			return monoBehavior.gameObject;
		}
		
		/// <summary>
		/// Checks direct children only. Destroying a child also removes its descendants.
		/// </summary>
		public static void DestroyChildrenOfType<T>(Transform parent) where T : Component
		{
			// We need to store off children to destroy first
			List<GameObject> objsToDestroy = new List<GameObject>();
			
			// Look through all children
			for ( int childIndex = 0, numChildren = parent.childCount; childIndex < numChildren; ++childIndex )
			{
				Transform childTransform = parent.GetChild(childIndex);
				
				// If this child transform is an element, try to visit it
				if (null != childTransform.GetComponent<T>())
				{
					objsToDestroy.Add(childTransform.gameObject);
				}
			}
			
			// Destroy the objects that were stored off
			for(int i = 0, count = objsToDestroy.Count; i < count; ++i )
			{
				Object.DestroyImmediate(objsToDestroy[i]);
			}
		}
		
		/// <summary>
		/// Returns the closest solution on the line segment AB, to the point.
		/// </summary>
		public static Vector3 ClosestPointOnLine(Vector3 linePointA, Vector3 linePointB, Vector3 point)
		{
			// Projects onto AB and clamps to the segment. Example: A (0,0,0), B (10,0,0) and point
			// (4,3,0) give (4,0,0); point (-2,1,0) gives A. Coincident A and B return A.
			Vector3 pointAToPoint = point - linePointA;
			Vector3 lineAToB = (linePointB - linePointA).normalized;
			float lineDistance = Vector3.Distance(linePointA, linePointB);
			float dot = Vector3.Dot(lineAToB, pointAToPoint);

			if( dot <= 0.0f ) return linePointA;
			if( dot >= lineDistance ) return linePointB;

			return linePointA + (lineAToB * dot);
		}
		
		/// <summary>
		/// Converts the delta of the given PointerEventData into the local space of a given RectTransform.
		/// </summary>
		/// <returns>The delta in RectTransform's local space.</returns>
		public static Vector2 GetEventDeltaInRectSpace(PointerEventData eventData, RectTransform rect)
		{
			Vector2 currentPos, prevPos;

			currentPos = eventData.position;
			// The previous screen position is rebuilt from the delta so that both points convert
			// with the same camera and rect.
			prevPos = currentPos - eventData.delta;
			Camera camera = eventData.pressEventCamera;

			RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, eventData.position, camera, out currentPos);
			RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, prevPos, camera, out prevPos);
			
			// The difference is taken in local space, so the rect's scale and rotation are
			// applied.
			return new Vector2(currentPos.x - prevPos.x, currentPos.y - prevPos.y);
		}
		
		/// <summary>
		/// Tells whether a raycast on the ui system at the given x and y screen coordinates will return a collision or not.
		/// </summary>
		public static bool IsScreenPointOverUI(float x, float y, List<RaycastResult> raycastResultsToFill)
		{
			// Fill the results list with any collisions at the given screen point
			raycastResultsToFill.Clear();
			// Needs an active EventSystem, which is used for both the event and the raycast.
			PointerEventData ped = new PointerEventData(EventSystem.current);
			ped.position = new Vector2(x, y);
			// The caller's list is cleared and refilled, so the hits can be inspected after the
			// call.
			EventSystem.current.RaycastAll(ped, raycastResultsToFill);
			
			return raycastResultsToFill.Count > 0;
		}

		/// <summary>
		/// Sets the color for transparent material.  Required for standard transparent materials to compute color correctly.
		/// </summary>
		public static void SetColorForTransparentMaterial(Material material, Color32 color)
		{
			// Alpha below 255 switches to premultiplied blending (One, OneMinusSrcAlpha) with
			// depth writes off. An opaque color never reverts these settings.
			if (color.a < 255)
			{
				material.SetInt("_Mode", 3);
				material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
				material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
				material.SetInt("_ZWrite", 0);
				material.DisableKeyword("_ALPHATEST_ON");
				material.DisableKeyword("_ALPHABLEND_ON");
				material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
				// 3000 is Unity's Transparent render queue, so the material draws after opaque
				// geometry.
				material.renderQueue = 3000;
			}
			
			material.color = color;
		}
	}
}
