using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DalvorioUIWindow : MonoBehaviour
{
	/// <summary>
	/// Key prefixes only: each stored key is prefix + "." + m_storedPositionKey, so with key "main"
	/// the x position is saved as "DalvorioUIWindowPosX.main".
	/// </summary>
	private const string PREF_WINDOW_POS_X = "DalvorioUIWindowPosX";
	private const string PREF_WINDOW_POS_Y = "DalvorioUIWindowPosY";
	private const string PREF_WINDOW_WIDTH = "DalvorioUIWindowWidth";
	private const string PREF_WINDOW_HEIGHT = "DalvorioUIWindowHeight";

	/// <summary>
	/// Added once above and once below the tallest title-bar button, so a 24-unit button gives a
	/// 28-unit bar.
	/// </summary>
	private const float TITLE_BAR_VERTICAL_PADDING = 2f;

	public DalvorioUI m_parentUI;
	public Canvas m_rootCanvas;

	public RectTransform m_content;
	public RectTransform m_minimizedWindow;
	public DalvorioUITitleBar m_titleBar;
	public CanvasGroup m_backButton;
	public RectTransform m_closeButton;
	public RectTransform m_scrollRect;
	public RectTransform m_resizeCorner;
	/// <summary>
	/// Cached in Initialize; SetActivePanel uses it, so it needs Initialize (reached through Show)
	/// to have run first.
	/// </summary>
	private ScrollRect m_scrollRectComponent;

	public DalvorioUIPanel m_homePanel;
	public DalvorioUIPanel m_currentPanel;

	[Tooltip("A unique string used to track this window's size and position between sessions")]
	public string m_storedPositionKey = string.Empty;

	/// <summary>
	/// Lower bounds for width and height applied by ClampRectToCanvas.
	/// </summary>
	public Vector2 m_minimumSize = new Vector2(160, 100);

	private bool m_initialized = false;
	private RectTransform m_scrollBar;
	/// <summary>
	/// Starts true so Initialize reserves scrollbar width; the first UpdateScrollBar then corrects
	/// it to match the current panel.
	/// </summary>
	private bool m_scrollBarEnabled = true;

	private RectTransform m_rectTransform;

	/// <summary>
	/// Guarded so it runs once, on the first Show.
	/// </summary>
	private void Initialize()
	{
		if (m_initialized)
		{
			return;
		}
		m_initialized = true;
		m_scrollBar = m_scrollRect.GetComponent<ScrollRect>().verticalScrollbar.transform as RectTransform;
		m_scrollRect.offsetMin = Vector2.zero;
		m_scrollRectComponent = m_scrollRect.GetComponent<ScrollRect>();
		m_rectTransform = transform as RectTransform;
		
		Vector2 offsetMax = Vector2.zero;
		// Pulls the viewport's right edge in by the scrollbar width so content is not drawn under
		// the bar.
		if (null != m_scrollBar && m_scrollBarEnabled)
		{
			offsetMax.x = -m_scrollBar.rect.width;
		}
		m_scrollRect.offsetMax = offsetMax;
		UpdateButtonLayout();
	}

	/// <summary>
	/// Public so callers can re-run the layout after changing button or resize-corner sizes.
	/// </summary>
	public void UpdateButtonLayout()
	{
		UpdateTitleBarLayout();
		UpdateResizeCornerLayout();
		UpdateMinimizedWindowLayout();
	}

	/// <summary>
	/// Makes the bar as tall as the tallest of the back and close buttons plus padding, and starts
	/// the content rect that far below the top. If both are missing or zero-height, nothing
	/// changes.
	/// </summary>
	private void UpdateTitleBarLayout()
	{
		if (null == m_titleBar)
		{
			return;
		}
		RectTransform titleBarRect = m_titleBar.transform as RectTransform;
		float height = 0;
		if (null != m_backButton)
		{
			height = Mathf.Max(height, (m_backButton.transform as RectTransform).sizeDelta.y);
		}
		if (null != m_closeButton)
		{
			height = Mathf.Max(height, m_closeButton.sizeDelta.y);
		}
		if (height > 0)
		{
			height += TITLE_BAR_VERTICAL_PADDING * 2;
			titleBarRect.sizeDelta = new Vector2(titleBarRect.sizeDelta.x, height);
			m_content.offsetMax = new Vector2(m_content.offsetMax.x, -height);
		}
	}

	private void UpdateResizeCornerLayout()
	{
		if (null != m_scrollBar)
		{
			// Raises the scrollbar's bottom by the resize corner's height so the two don't
			// overlap; with no corner the offset is 0.
			m_scrollBar.offsetMin = new Vector2(m_scrollBar.offsetMin.x, (null == m_resizeCorner) ? 0 : m_resizeCorner.sizeDelta.y);
		}
	}

	private void UpdateMinimizedWindowLayout()
	{
		if (null == m_minimizedWindow)
		{
			return;
		}
		Vector2 size = m_minimizedWindow.sizeDelta;
		m_minimizedWindow.anchoredPosition = new Vector2(-size.x / 2, size.y / 2);
	}

	/// <summary>
	/// Re-checked every frame so content that grows or shrinks after a panel switch still toggles
	/// the scrollbar.
	/// </summary>
	private void Update()
	{
		UpdateScrollBar();
	}

	public void Show(bool resetToHome)
	{
		if (IsMinimized())
		{
			m_minimizedWindow.gameObject.SetActive(false);
		}
		if (gameObject.activeSelf)
		{
			return;
		}
		
		Initialize();
		if (!string.IsNullOrEmpty(m_storedPositionKey))
		{
			// Position and size the window based on what we stored in PlayerPrefs
			Rect storedRect = GetStoredWindowRect();
			m_rectTransform.sizeDelta = new Vector2(storedRect.width, storedRect.height);
			m_rectTransform.anchoredPosition = new Vector2(storedRect.x, storedRect.y);
		}
		gameObject.SetActive(true);
		// History is cleared first so the back button is disabled, and false keeps the previous
		// panel off the stack.
		if (resetToHome || null == m_currentPanel)
		{
			ClearPanelHistory();
			SetActivePanel(m_homePanel, false);
		}
		// The restored rect may differ from the panel's last size, so the panel is told the
		// viewport size again.
		UpdatePanelSize();
	}

	public void Hide(bool minimize)
	{
		if (minimize && null != m_minimizedWindow)
		{
			m_minimizedWindow.gameObject.SetActive(true);
		}
		gameObject.SetActive(false);
	}

	public bool IsVisible()
	{
		return gameObject.activeSelf;
	}

	public bool IsMinimized()
	{
		return null != m_minimizedWindow && m_minimizedWindow.gameObject.activeSelf;
	}

	public void ToggleVisibility(bool minimizeIfHiding)
	{
		if (gameObject.activeSelf)
		{
			Hide(minimizeIfHiding);
		}
		else
		{
			Show(false);
		}
	}

	#region Window Panel Navigation
	/// <summary>
	/// Back-navigation stack; the last item is the most recently left panel.
	/// </summary>
	private List<DalvorioUIPanel> m_panelHistory = new List<DalvorioUIPanel>();

	private void AddToPanelHistory(DalvorioUIPanel panel)
	{
		m_panelHistory.Add(panel);
		SetBackButtonInteractable(true);
	}

	/// <summary>
	/// Returns null when empty; the back button is disabled once the last entry is removed.
	/// </summary>
	private DalvorioUIPanel PopPanelHistory()
	{
		if (m_panelHistory.Count == 0)
		{
			return null;
		}
		int index = m_panelHistory.Count - 1;
		DalvorioUIPanel panel = m_panelHistory[index];
		m_panelHistory.RemoveAt(index);

		SetBackButtonInteractable(m_panelHistory.Count != 0);
		return panel;
	}

	private void ClearPanelHistory()
	{
		m_panelHistory.Clear();
		SetBackButtonInteractable(false);
	}

	public void OnBackButtonPressed()
	{
		// Passes false so going back does not push the panel being left, letting repeated presses
		// walk down the stack.
		SetActivePanel(PopPanelHistory(), false);
	}

	/// <summary>
	/// Uses the CanvasGroup to block input and dims the button to 0.3 alpha while it has nothing to
	/// go back to.
	/// </summary>
	private void SetBackButtonInteractable(bool interactable)
	{
		if (interactable)
		{
			m_backButton.interactable = true;
			m_backButton.alpha = 1.0f;
		}
		else
		{
			m_backButton.interactable = false;
			m_backButton.alpha = 0.3f;
		}
	}

	public void SetActivePanel(DalvorioUIPanel panel)
	{
		SetActivePanel(panel, true);
	}

	public void SetActivePanelWithoutHistory(DalvorioUIPanel panel)
	{
		SetActivePanel(panel, false);
	}

	/// <summary>
	/// Does nothing if the panel is already shown. Otherwise it stops scroll inertia so the old
	/// velocity doesn't carry over, deactivates the old panel and optionally pushes it, then makes
	/// the new panel the scroll content and activates it.
	/// </summary>
	public void SetActivePanel(DalvorioUIPanel panel, bool addToHistory)
	{
		if (m_currentPanel == panel)
		{
			return;
		}
		m_scrollRectComponent.StopMovement();

		DalvorioUIPanel currentPanel = m_currentPanel;
		if (null != currentPanel)
		{
			currentPanel.OnPanelDeactivated();
			currentPanel.gameObject.SetActive(false);
			if (addToHistory)
			{
				AddToPanelHistory(currentPanel);
			}
		}
		m_titleBar.SetTitle(panel.m_panelName);
		m_currentPanel = panel;
		m_scrollRectComponent.content = panel.transform as RectTransform;
		panel.gameObject.SetActive(true);
		panel.OnPanelActivated();

		UpdatePanelSize();
		// Forces layout before UpdateScrollBar so the new panel's preferred height is current when
		// compared with the viewport.
		Canvas.ForceUpdateCanvases();
		UpdateScrollBar();
	}

	private void SetScrollBarEnabled(bool enabled)
	{
		m_scrollBarEnabled = enabled;
		m_scrollBar.gameObject.SetActive(enabled);
		// Viewport right offset is minus the scrollbar width when shown and 0 when hidden; panels
		// are resized because the viewport width changed.
		m_scrollRect.offsetMax = new Vector2(enabled ? -m_scrollBar.rect.width : 0, m_scrollRect.offsetMax.y);
		UpdatePanelSize();
	}

	/// <summary>
	/// Returns true only when the scrollbar state flips. With a 300-unit viewport, a panel of
	/// preferred height 450 shows the bar and one of 250 hides it; having no current panel hides
	/// it.
	/// </summary>
	public bool UpdateScrollBar()
	{
		if (m_scrollBarEnabled)
		{
			if (null == m_currentPanel ||
				GetPreferredHeight(m_currentPanel.m_rectTransform) <= m_scrollRect.rect.height)
			{
				SetScrollBarEnabled(false);
				return true;
			}
		}
		else
		{
			if (null != m_currentPanel &&
				GetPreferredHeight(m_currentPanel.m_rectTransform) > m_scrollRect.rect.height)
			{
				SetScrollBarEnabled(true);
				return true;
			}
		}
		return false;
	}

	private float GetPreferredHeight(RectTransform rect)
	{
		// Preferred height resolved across the layout elements on the rect, falling back to 0.
		return LayoutUtility.GetLayoutProperty(rect, (ILayoutElement e) => e.preferredHeight, 0);
	}
	#endregion

	#region Storing Size and Position
	public void OnWindowResized(float width, float height)
	{
		// The panel is sized from the viewport, then the new rect is persisted.
		UpdatePanelSize();
		StoreWindowRect();
	}

	public void OnWindowMoved()
	{
		StoreWindowRect();
	}

	private void UpdatePanelSize()
	{
		if (null != m_currentPanel)
		{
			// Passes the scroll viewport's size, which excludes the title bar and any visible
			// scrollbar.
			m_currentPanel.OnPanelSizeChanged(m_scrollRect.rect.width, m_scrollRect.rect.height);
		}
	}

	/// <summary>
	/// If any of the four keys is missing, the default rect is used; values that are read are
	/// clamped to the canvas.
	/// </summary>
	private Rect GetStoredWindowRect()
	{
		if (string.IsNullOrEmpty(m_storedPositionKey))
		{
			return GetDefaultWindowRect();
		}
		string posXKey = PREF_WINDOW_POS_X + "." + m_storedPositionKey;
		string posYKey = PREF_WINDOW_POS_Y + "." + m_storedPositionKey;
		string widthKey = PREF_WINDOW_WIDTH + "." + m_storedPositionKey;
		string heightKey = PREF_WINDOW_HEIGHT + "." + m_storedPositionKey;
		if (!PlayerPrefs.HasKey(posXKey) ||
		    !PlayerPrefs.HasKey(posYKey) ||
		    !PlayerPrefs.HasKey(widthKey) ||
		    !PlayerPrefs.HasKey(heightKey))
		{
			return GetDefaultWindowRect();
		}

		float x = PlayerPrefs.GetFloat(posXKey);
		float y = PlayerPrefs.GetFloat(posYKey);
		float width = PlayerPrefs.GetFloat(widthKey);
		float height = PlayerPrefs.GetFloat(heightKey);
		Rect source = new Rect(x, y, width, height);
		return ClampRectToCanvas(source);
	}

	private void StoreWindowRect()
	{
		Vector2 position = m_rectTransform.anchoredPosition;
		Vector2 size = m_rectTransform.sizeDelta;
		// Stores anchoredPosition as x,y and sizeDelta as width,height, the same mapping Show
		// applies when restoring.
		StoreWindowRect(new Rect(position.x, position.y, size.x, size.y));
	}

	private void StoreWindowRect(Rect windowRect)
	{
		if (string.IsNullOrEmpty(m_storedPositionKey))
		{
			return;
		}
		string posXKey = PREF_WINDOW_POS_X + "." + m_storedPositionKey;
		string posYKey = PREF_WINDOW_POS_Y + "." + m_storedPositionKey;
		string widthKey = PREF_WINDOW_WIDTH + "." + m_storedPositionKey;
		string heightKey = PREF_WINDOW_HEIGHT + "." + m_storedPositionKey;
		PlayerPrefs.SetFloat(posXKey, windowRect.x);
		PlayerPrefs.SetFloat(posYKey, windowRect.y);
		PlayerPrefs.SetFloat(widthKey, windowRect.width);
		PlayerPrefs.SetFloat(heightKey, windowRect.height);
	}

	/// <summary>
	/// 500×500 at the anchor origin, clamped like stored values.
	/// </summary>
	private Rect GetDefaultWindowRect()
	{
		return ClampRectToCanvas(new Rect(0, 0, 500, 500));
	}

	/// <summary>
	/// Converts the canvas size into the window's local units by dividing by the window-to-canvas
	/// scale ratio. For example, a 1920-wide canvas with the window at twice the canvas scale gives
	/// maxWidth 960.
	/// </summary>
	private Rect ClampRectToCanvas(Rect source)
	{
		if (null == m_rootCanvas)
		{
			return source;
		}
		Rect canvasRect = (m_rootCanvas.transform as RectTransform).rect;
		Vector3 canvasScale = m_rootCanvas.transform.lossyScale;
		Vector3 windowScale = transform.lossyScale;
		float xScale = windowScale.x / canvasScale.x;
		float yScale = windowScale.y / canvasScale.y;
		float maxWidth = canvasRect.width / xScale;
		float maxHeight = canvasRect.height / yScale;
		source.width = Mathf.Clamp(source.width, m_minimumSize.x, maxWidth);
		source.height = Mathf.Clamp(source.height, m_minimumSize.y, maxHeight);
		// x stays in [0, maxWidth - width], so the right edge stays inside. y stays in [height -
		// maxHeight, 0], so with maxHeight 1080 and height 400 y lies in [-680, 0], keeping the
		// bottom inside.
		source.x = Mathf.Clamp(source.x, 0, maxWidth - source.width);
		source.y = Mathf.Clamp(source.y, source.height - maxHeight, 0);
		return source;
	}
	#endregion
}
