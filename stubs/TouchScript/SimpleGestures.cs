// Replacement for the TouchScript add-on's SimplePanGesture and SimpleScaleGesture (see README).
using System;
using UnityEngine;

namespace TouchScript.Gestures.Simple
{
	// Pan: the centroid of the active touches moves past 0.5 cm.
	public class SimplePanGesture : Gesture
	{
		private Vector2 m_start;
		private int m_startCount;

		public event EventHandler<EventArgs> PanStarted;
		public event EventHandler<EventArgs> Panned;
		public event EventHandler<EventArgs> PanCompleted;

		protected override void Recognize()
		{
			if (m_began)
			{
				if (ScreenPosition != PreviousScreenPosition && null != Panned)
				{
					Panned(this, EventArgs.Empty);
				}
				return;
			}
			if (m_startCount != ActiveTouches.Count)
			{
				m_startCount = ActiveTouches.Count;
				m_start = PreviousScreenPosition;
			}
			if ((ScreenPosition - m_start).magnitude > ThresholdPixels && TryBegin())
			{
				if (null != PanStarted) PanStarted(this, EventArgs.Empty);
				if (null != Panned) Panned(this, EventArgs.Empty);
			}
		}

		protected override void OnTouchesEnded(bool began)
		{
			m_startCount = 0;
			if (began && null != PanCompleted) PanCompleted(this, EventArgs.Empty);
		}
	}

	// Scale: with two touches, LocalDeltaScale is their distance over the previous frame's distance.
	public class SimpleScaleGesture : Gesture
	{
		private float m_startDistance = -1f;

		public float LocalDeltaScale { get; private set; }
		public event EventHandler<EventArgs> Scaled;

		protected override void Recognize()
		{
			LocalDeltaScale = 1f;
			if (ActiveTouches.Count != 2)
			{
				m_startDistance = -1f;
				return;
			}
			float distance = Vector2.Distance(ActiveTouches[0].Position, ActiveTouches[1].Position);
			float previous = Vector2.Distance(ActiveTouches[0].PreviousPosition, ActiveTouches[1].PreviousPosition);
			if (!m_began)
			{
				if (m_startDistance < 0f)
				{
					m_startDistance = previous;
				}
				if (Mathf.Abs(distance - m_startDistance) <= ThresholdPixels || !TryBegin())
				{
					return;
				}
			}
			if (previous > 0f && distance != previous)
			{
				LocalDeltaScale = distance / previous;
				if (null != Scaled) Scaled(this, EventArgs.Empty);
			}
		}

		protected override void OnTouchesEnded(bool began)
		{
			m_startDistance = -1f;
		}
	}
}
