/*
 * Base for custom layout groups: subclasses supply SetLayoutHorizontal and SetLayoutVertical, and
 * this class asks LayoutRebuilder to rebuild the group when it is enabled, disabled, animated or
 * resized. A resize triggers a rebuild only for a root group, meaning one whose parent has no
 * ILayoutGroup.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class DalvorioUILayoutGroup : UIBehaviour, ILayoutGroup, ILayoutController
{
    protected RectTransform m_rectTransform;

    protected RectTransform rectTransform
    {
        get
        {
            if (null == m_rectTransform)
            {
                // This is null if the object has no RectTransform.
                m_rectTransform = transform as RectTransform;
            }
            return m_rectTransform;
        }
    }

    protected bool isRootLayoutGroup
    {
        get
        {
            var parent = transform.parent;
            if (parent == null)
                return true;
            return transform.parent.GetComponent(typeof(ILayoutGroup)) == null;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        SetDirty();
    }

    protected override void OnDisable()
    {
        // Calls LayoutRebuilder directly instead of SetDirty, which skips its IsActive check so
        // the layout still rebuilds as the group goes away.
        LayoutRebuilder.MarkLayoutForRebuild(rectTransform);

        base.OnDisable();
    }

    protected override void OnDidApplyAnimationProperties()
    {
        SetDirty();
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();

        if (isRootLayoutGroup)
        {
            SetDirty();
        }
    }

    public abstract void SetLayoutHorizontal();
    public abstract void SetLayoutVertical();

    protected void SetDirty()
    {
        if (!IsActive())
            return;

        LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
    }
}
