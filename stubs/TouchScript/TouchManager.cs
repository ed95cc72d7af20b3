// Replacement for the TouchScript add-on's TouchManager, ITouchManager, ITouch and TouchEventArgs (see README):
// touches come from UnityEngine.Input (set through Host.SetTouches) and are turned into ITouch objects once a frame.
// As in TouchScript, the manager lives on a "TouchManager Instance" object made on first use in play mode.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TouchScript
{
	public interface ITouch
	{
		int Id { get; }
		Vector2 Position { get; }
		Vector2 PreviousPosition { get; }
	}

	public class TouchEventArgs : EventArgs
	{
		public IList<ITouch> Touches { get; private set; }
		public TouchEventArgs(IList<ITouch> touches) { Touches = touches; }
	}

	public interface ITouchManager
	{
		float DotsPerCentimeter { get; }
		int NumberOfTouches { get; }
		IList<ITouch> ActiveTouches { get; }
		event EventHandler<TouchEventArgs> TouchesBegan;
		event EventHandler<TouchEventArgs> TouchesEnded;
		event EventHandler<TouchEventArgs> TouchesCancelled;
	}

	public static class TouchManager
	{
		public static ITouchManager Instance { get { return TouchManagerInstance.Instance; } }
	}

	public sealed class TouchManagerInstance : MonoBehaviour, ITouchManager
	{
		private static TouchManagerInstance s_instance;

		// Null in edit mode; a new one after the old one was destroyed (as by Host.Reset).
		public static TouchManagerInstance Instance
		{
			get
			{
				if (null == s_instance && Application.isPlaying)
				{
					s_instance = new GameObject("TouchManager Instance").AddComponent<TouchManagerInstance>();
				}
				return null == s_instance ? null : s_instance;
			}
		}

		private sealed class TouchPoint : ITouch
		{
			public int Id { get; set; }
			public Vector2 Position { get; set; }
			public Vector2 PreviousPosition { get; set; }
		}

		private readonly List<ITouch> m_touches = new List<ITouch>();
		private int m_frame = -1;

		public event EventHandler<TouchEventArgs> TouchesBegan;
		public event EventHandler<TouchEventArgs> TouchesEnded;
		public event EventHandler<TouchEventArgs> TouchesCancelled;

		public float DotsPerCentimeter { get { return (Screen.dpi > 0f ? Screen.dpi : 96f) / 2.54f; } }
		public int NumberOfTouches { get { UpdateTouches(); return m_touches.Count; } }
		public IList<ITouch> ActiveTouches { get { UpdateTouches(); return m_touches; } }

		// Whoever asks first in a frame updates the touches and raises the events.
		private void UpdateTouches()
		{
			int frame = Time.frameCount;
			if (frame == m_frame)
			{
				return;
			}
			m_frame = frame;
			List<ITouch> began = new List<ITouch>(), ended = new List<ITouch>(), cancelled = new List<ITouch>();
			List<ITouch> current = new List<ITouch>();
			for (int i = 0, n = Input.touchCount; i < n; ++i)
			{
				Touch touch = Input.GetTouch(i);
				TouchPoint point = (TouchPoint)m_touches.Find(t => t.Id == touch.fingerId);
				bool gone = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
				if (null == point)
				{
					if (gone)
					{
						continue;
					}
					point = new TouchPoint { Id = touch.fingerId, Position = touch.position };
					began.Add(point);
				}
				point.PreviousPosition = point.Position;
				point.Position = touch.position;
				if (!gone)
				{
					current.Add(point);
				}
				else
				{
					(touch.phase == TouchPhase.Canceled ? cancelled : ended).Add(point);
				}
			}
			foreach (ITouch touch in m_touches)
			{
				if (!current.Contains(touch) && !ended.Contains(touch) && !cancelled.Contains(touch))
				{
					ended.Add(touch);
				}
			}
			m_touches.Clear();
			m_touches.AddRange(current);
			Raise(TouchesBegan, began);
			Raise(TouchesEnded, ended);
			Raise(TouchesCancelled, cancelled);
		}

		private void Raise(EventHandler<TouchEventArgs> handler, List<ITouch> touches)
		{
			if (touches.Count != 0 && null != handler)
			{
				handler(this, new TouchEventArgs(touches));
			}
		}
	}
}
