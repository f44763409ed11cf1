/*
 * Describes, as serializable data and two ScriptableObject assets, the windows, modal views, zones
 * and layouts a runtime editor can show. WindowLibrary holds named subwindows, subviews, layouts
 * and dialog infos and looks them up by name. WindowLayout keeps a root PersistentLayoutInfo whose
 * tab groups it turns, recursively, into a tree of binary splits with fixed, headerless panes, and
 * it maps zone names to colours through a dictionary built on first use.
 */
using Battlehub.RTEditor;
using Battlehub.UIControls.DockPanels;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace GARTATRO.RuntimeEditor
{
 //-----------------------------------------------------------------
 #region "CLASS"
 //-----------------------------------------------------------------

 [System.Serializable]
 public class SubView
 {
  //-----------------------------------------------------------------
  #region "public member fields"
  //-----------------------------------------------------------------

  public string name;
  /// <summary>
  /// Zones this view may be placed in; the first entry doubles as the default zone.
  /// </summary>
  public string[] zones;
  public WindowDescriptor descriptor;
  /// <summary>
  /// Returns the empty string when no zone is listed.
  /// </summary>
  public string DefaultZone
  {
   get { return ( zones.Length > 0 ) ? zones[ 0 ] : string.Empty; }
  }
  /// <summary>
  /// Matches by exact string equality through LINQ Contains.
  /// </summary>
  public bool IsZoneAllowed( string p_zone )
  {
   return zones.Contains( p_zone );
  }

  //-----------------------------------------------------------------
  #endregion

 }

 [System.Serializable]
 public class SubWindow : SubView
 {
  //-----------------------------------------------------------------
  #region "public member fields"
  //-----------------------------------------------------------------

  public bool useInteractiveCursor;

  //-----------------------------------------------------------------
  #endregion

 }
 [System.Serializable]
 public class ZoneLayout
 {
  //-----------------------------------------------------------------
  #region "public member fields"
  //-----------------------------------------------------------------

  public string name;
  public UnityEngine.Color color;

  //-----------------------------------------------------------------
  #endregion
 }
 /// <summary>
 /// Asset that pairs a root layout description with the zone colours drawn for it.
 /// </summary>
 [CreateAssetMenu( fileName = "MainLayout", menuName = "GARTATRO/Window Layout", order = 1 )]
 public class WindowLayout : ScriptableObject
 {
  //=================================================================
  #region "PRIVATE MEMBER FIELDS"
  //=================================================================

  [SerializeField] PersistentLayoutInfo m_root;

  [SerializeField] List<ZoneLayout> m_zones;
  /// <summary>
  /// Built lazily from m_zones on the first indexer use and not rebuilt afterwards, so later edits
  /// to m_zones are not seen by it.
  /// </summary>
  Dictionary<string, ZoneLayout> m_accelerator = null;

  //=================================================================
  #endregion


  //=================================================================
  #region "PUBLIC PROPERTIES"
  //=================================================================
  public PersistentLayoutInfo Root
  {
   get { return m_root; }
  }

  /// <summary>
  /// Returns null for an unknown zone name instead of throwing.
  /// </summary>
  public ZoneLayout this[ string p_layout ]
  {
   get
   {
    if ( m_accelerator == null )
    {
     RefreshAccelerator();
    }
    ZoneLayout l_layout;
    m_accelerator.TryGetValue( p_layout, out l_layout );
    return l_layout;
   }
  }

  //=================================================================
  #endregion

  public PersistentLayoutInfo CreateLayout()
  {
   // Builds a fresh tree from Root rather than returning Root itself.
   return CreateLayout( Root );
  }

  //=================================================================
  #region "PRIVATE METHODS"
  //=================================================================

  void RefreshAccelerator()
  {
   // ToDictionary throws if two zones share a name.
   m_accelerator = m_zones.ToDictionary( p_zone => p_zone.name );
  }

  /// <summary>
  /// Turns a run of two or more sibling layouts into a right-leaning chain of splits. p_size is the
  /// share of the whole still left for this node, so each Ratio is rescaled to it. For ratios 0.5,
  /// 0.3, 0.2: the first node gets 0.5/1 = 0.5, the next gets 0.3/(1*0.5) = 0.6, and its Child1 is
  /// the last layout, so the panes end up with 0.5, 0.3 and 0.2 of the space.
  /// </summary>
  static PersistentLayoutInfo CreateLayout( List<PersistentLayoutInfo> p_layouts, bool p_isVertical, float p_size )
  {
   var l_root = new PersistentLayoutInfo
   {
    IsVertical = p_isVertical,
    Child0 = CreateLayout( p_layouts[ 0 ] ),
    Ratio = p_layouts[ 0 ].Ratio / p_size,
   };
   // Two remaining items end the chain, so the list never gets shorter than two.
   if ( 2 == p_layouts.Count )
   {
    l_root.Child1 = CreateLayout( p_layouts[ 1 ] );
   }
   else
   {
    // Consumes the list passed in; callers hand over a copy so the source TabGroup array keeps all
    // its entries.
    p_layouts.RemoveAt( 0 );
    l_root.Child1 = CreateLayout( p_layouts, p_isVertical, p_size * ( 1f - l_root.Ratio ) );
   }
   return l_root;
  }
  /// <summary>
  /// A node with no WindowType and several tabs becomes splits, oriented by its first tab's
  /// IsVertical. A node with one tab collapses into that tab's window. Any other node becomes a
  /// leaf with its own WindowType.
  /// </summary>
  static PersistentLayoutInfo CreateLayout( PersistentLayoutInfo p_layout )
  {
   if ( string.IsNullOrEmpty( p_layout.WindowType ) && ( p_layout.TabGroup.Length > 1 ) )
   {
    return CreateLayout( new List<PersistentLayoutInfo>( p_layout.TabGroup ), p_layout.TabGroup[ 0 ].IsVertical, 1 );
   }
   else if ( 1 == p_layout.TabGroup.Length )
   {
    // Every leaf fills its slot and is fixed: no drag, close, maximize or header.
    return new PersistentLayoutInfo
    {
     WindowType = p_layout.TabGroup[ 0 ].WindowType,
     Ratio = 1.0f,
     CanDrag = false,
     CanClose = false,
     CanMaximize = false,
     IsHeaderVisible = false,
     IsOn = true,
    };
   }
   else
   {
    return new PersistentLayoutInfo
    {
     WindowType = p_layout.WindowType,
     Ratio = 1.0f,
     CanDrag = false,
     CanClose = false,
     CanMaximize = false,
     IsHeaderVisible = false,
     IsOn = true,
    };
   }
  }
  //=================================================================
  #endregion
 }

 /// <summary>
 /// Asset listing every window, view, layout and dialog the editor can look up by name.
 /// </summary>
 [CreateAssetMenu( fileName = "WindowLibrary", menuName = "GARTATRO/Window Library", order = 1 )]
 public class WindowLibrary : ScriptableObject
 {
  //=================================================================
  #region "PRIVATE MEMBER FIELDS"
  //=================================================================

  [Tooltip("A subwindow is displayed in the main window.")]
  [SerializeField] SubWindow[] m_subwindows;
  [Tooltip("A subview is displayed in modales.")]
  [SerializeField] SubView[] m_subviews;
  /// <summary>
  /// Looked up by name through GetItem.
  /// </summary>
  [SerializeField] LibraryItem<WindowLayout>[] m_layouts;
  [SerializeField] LibraryItem<DialogInfo>[] m_dialogInfo;

  //=================================================================
  #endregion

  //=================================================================
  #region "PUBLIC PROPERTIES"
  //=================================================================

  public SubWindow[] Windows { get { return m_subwindows; } }
  public SubView[] Views { get { return m_subviews; } }
  public LibraryItem<WindowLayout>[] Layouts { get { return m_layouts; } }
  public LibraryItem<DialogInfo>[] DialogInfoInfo { get { return m_dialogInfo; } }

  //=================================================================
  #endregion


  //=================================================================
  #region "PUBLIC METHODS"
  //=================================================================
  public SubView GetSubViewItem( string p_name )
  {
   // Linear scan that returns the first view whose name matches exactly, or null when none does.
   foreach ( var l_item in m_subviews )
   {
    if ( l_item.name.Equals( p_name ) ) return l_item;
   }
   return null;
  }
  public WindowLayout GetLayoutItem( string p_name )
  {
   return m_layouts.GetItem( p_name );
  }
  public DialogInfo GetDialogItem( string p_name )
  {
   return m_dialogInfo.GetItem( p_name );
  }

  //=================================================================
  #endregion
 }
 //-----------------------------------------------------------------
 #endregion
}
