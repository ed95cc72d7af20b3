/*
 * Shows the element the user is looking at as a colored outline plus two text lines, the proxy's
 * class and its description. UpdateOverlay tints the outline with the element's color when it
 * supports that criteria, or white otherwise. It then looks up the element's game object and its
 * DalvorioElementProxy; if there is no proxy, both lines are set empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class DalvorioHUDOverlay : MonoBehaviour
{
    private const string DEFAULT_DISPLAY_STRING = "";

    public Text m_line1;
    public Text m_line2;
    public Image m_outline;

    /// <summary>
    /// Longer strings keep their first 40 characters plus "...", giving 43 characters.
    /// </summary>
    public int m_maxTextChars = 40;
    public float m_outlineAlpha = 0.7f;

    public void UpdateOverlay( Dalvorio.IDalvorioElementInfo elementInfo )
    {
        SetBorderColor( elementInfo );

        //look up the item proxy which is associated with this IDalvorioElementInfo
        GameObject itemGameObject = Dalvorio.DalvorioUtility.GetGameObjectFromElementInfo( elementInfo );

        //try to read a proxy out of it
        DalvorioElementProxy elementProxy = itemGameObject == null ? null : itemGameObject.GetComponent<DalvorioElementProxy>();

        //set the item labels
        SetClassName( elementProxy );
        SetClassInstance( elementProxy );
    }

    private void SetBorderColor(Dalvorio.IDalvorioElementInfo elementInfo)
    {
        Color color = elementInfo.SupportsCriteriaType( Dalvorio.DalvorioCriteria.CriteriaType.Color ) ?
            (Color) elementInfo.Color : Color.white;

        // The alpha is always replaced, whichever color source was used.
        color.a = m_outlineAlpha;
        m_outline.color = color;
    }

    private void SetClassName(DalvorioElementProxy elementProxy)
    {
        m_line1.text = null == elementProxy ? string.Empty : TruncateString( elementProxy.m_itemClass );
    }

    private void SetClassInstance(DalvorioElementProxy elementProxy)
    {
        m_line2.text = null == elementProxy ? string.Empty : TruncateString( elementProxy.m_itemDescription );
    }

    private string TruncateString(string str)
    {
        if (str.Length <= m_maxTextChars)
        {
            return str;
        }
        return str.Substring( 0, m_maxTextChars ) + "...";
    }
}
