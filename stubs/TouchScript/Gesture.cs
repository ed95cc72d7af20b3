// Replacement for the TouchScript add-on's Gesture and IGestureDelegate (see README): a gesture takes the touches
// its delegate lets it receive, tracks their centroid each Update, and begins when its subclass recognises it and
// the delegate's ShouldBegin agrees (a refused gesture fails until its touches end). Gestures recognise independently.
using System.Collections.Generic;
using TouchScript.Gestures;
using UnityEngine;

namespace TouchScript
{
	public interface IGestureDelegate
	{
		bool ShouldReceiveTouch(Gesture gesture, ITouch touch);
		bool ShouldBegin(Gesture gesture);
	}
}

namespace TouchScript.Gestures
{
	public abstract class Gesture : MonoBehaviour
	{
		private readonly List<ITouch> m_activeTouches = new List<ITouch>();
		private readonly List<ITouch> m_seenTouches = new List<ITouch>();
		private bool m_failed;
		protected bool m_began;

		public IGestureDelegate Delegate { get; set; }
		public IList<ITouch> ActiveTouches { get { return m_activeTouches; } }
		public Vector2 ScreenPosition { get; private set; }
		public Vector2 PreviousScreenPosition { get; private set; }

		// Gestures on the same GameObject are friendly (may be recognised together).
		public bool IsFriendly(Gesture gesture)
		{
			return null != gesture && gesture.gameObject == gameObject;
		}

		protected virtual void Update()
		{
			IList<ITouch> touches = TouchManager.Instance.ActiveTouches;
			m_activeTouches.RemoveAll(t => !touches.Contains(t));
			m_seenTouches.RemoveAll(t => !touches.Contains(t));
			foreach (ITouch touch in touches)
			{
				if (!m_seenTouches.Contains(touch))
				{
					m_seenTouches.Add(touch);
					if (null == Delegate || Delegate.ShouldReceiveTouch(this, touch))
					{
						m_activeTouches.Add(touch);
					}
				}
			}
			if (m_activeTouches.Count == 0)
			{
				bool began = m_began;
				m_began = m_failed = false;
				OnTouchesEnded(began);
				return;
			}
			Vector2 position = Vector2.zero, previous = Vector2.zero;
			foreach (ITouch touch in m_activeTouches)
			{
				position += touch.Position;
				previous += touch.PreviousPosition;
			}
			ScreenPosition = position / m_activeTouches.Count;
			PreviousScreenPosition = previous / m_activeTouches.Count;
			if (!m_failed)
			{
				Recognize();
			}
		}

		// Called each frame with active touches, unless the gesture failed.
		protected abstract void Recognize();

		// Called each frame without active touches; began: the gesture had begun until now.
		protected abstract void OnTouchesEnded(bool began);

		// Asks the delegate; false makes the gesture fail until its touches end.
		protected bool TryBegin()
		{
			m_failed = null != Delegate && !Delegate.ShouldBegin(this);
			m_began = !m_failed;
			return m_began;
		}

		protected static float ThresholdPixels { get { return 0.5f * TouchManager.Instance.DotsPerCentimeter; } }
	}
}
