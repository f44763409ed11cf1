/*
 * Synchronizes a UI element's RectTransform size and, optionally, its Text content, color and font
 * size. The client with permission copies the live UI values into the XdeSyncVar fields every
 * frame, and the hook methods named in the attributes apply received values to both the components
 * and the fields.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using RalmeTor.Core;

namespace XdeNetwork
{

[RequireComponent(typeof(XdeNetworkTransform))]
[AddComponentMenu("XDE/Network/Xde Network Rect Transform")]
public class XdeNetworkRectTransform : MonoBehaviour {

  public bool syncUIText = true;

  [XdeSyncVar("OnTextModified")]
  private string  m_text;

  [XdeSyncVar("OnTextColorModified")]
  private Color   m_textColor;

  [XdeSyncVar("OnFontSizeModified")]
  private int     m_fontSize;

  [XdeSyncVar("OnSizeModified")]
  private Vector2 m_size;

  private IXdePermissionFilter m_permission;
  private Text                 m_uitext;
  private RectTransform        m_rt;

  [Inject]
  private void Init() {
    // All three lookups are on this GameObject; the Text may be absent, which the text hooks and
    // Update check for.
    m_permission = GetComponent<IXdePermissionFilter>();
    m_rt         = GetComponent<RectTransform>();
    m_uitext     = GetComponent<Text>();
  }

  public void OnSizeModified(Vector2 v) {
    m_size = v;
    m_rt.sizeDelta = m_size;
  }

  public void OnTextModified(string t) {
    if(m_uitext != null)
      m_uitext.text = t;
    m_text = t;
  }

  public void OnTextColorModified(Color c) {
    if(m_uitext != null)
      m_uitext.color = c;
    m_textColor = c;
  }

  public void OnFontSizeModified(int s) {
    if(m_uitext != null)
      m_uitext.fontSize = s;
    m_fontSize = s;
  }

  void Update() {
    if(m_permission.HasPermission()) {
      if(m_rt != null)
        m_size = m_rt.sizeDelta;
      // syncUIText only stops reading from the Text; the hooks still apply received text values.
      if(m_uitext != null && syncUIText) {
        m_text = m_uitext.text;
        m_textColor = m_uitext.color;
        m_fontSize  = m_uitext.fontSize;
      }
    }
  }

}

}
