/*
 * Keeps the intervals drawn between pairs of keys on the timeline. On enable it subscribes to the
 * sibling LSKeyManager's OnKeyPairCreated event. Each pair gets its own tinted copy of the
 * interval material and becomes an interval, unless an interval already spans the same frames.
 * Changes set the timeline control's m_drawEnable flag to request a redraw. The removal methods
 * drop the intervals touching a key and ask the key manager to remove the affected keys;
 * RefreshContiguousList first bridges the gap with a new interval between the outer keys.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace GARTATRO.RuntimeEditor
{
  public class LSIntervalManager : MonoBehaviour
  {
    #region Intervals
    /// <summary>
    /// Recreated in OnEnable, so listeners must subscribe after it. The add event fires only for
    /// intervals that AddInterval actually stores.
    /// </summary>
    public LSIntervalEvent m_intervalAddEvent;
    public LSIntervalEvent m_intervalSelectEvent;
    public LSIntervalEvent m_intervalMoveEvent;

    private LSKeyManager m_keyManager;
    protected LSTimelineControl m_timelineControl;
    #endregion
    #region GetSet
    public Mesh Shape
    {
      get
      {
        return m_shape;
      }
    }
    public Material Material
    {
      get
      {
        return m_materialInterval;
      }
    }

    public List<Color> Colors
    {
      get { return m_colorsInterval; }
    }

    public List<LSInterval> Intervals { get; set; }

    public List<KeyPair> KeyPairs
    {
      get
      {
        return m_keyPair;
      }

      set
      {
        m_keyPair = value;
      }
    } 
    #endregion
    #region ADD
    [SerializeField]
    private Mesh m_shape;
    [SerializeField]
    private Material m_materialInterval;
    [SerializeField]
    private List<Color> m_colorsInterval;
    /// <summary>
    /// Receives every pair from the key manager, including pairs that AddInterval rejects as
    /// duplicates. The removal methods here do not touch it.
    /// </summary>
    private List<KeyPair> m_keyPair;
    public LSTimelineLabel m_timelineLabel;
    #endregion REG
    #region Class-helper to reference
    public struct KeyPair
    {
      LSKey m_firstKey;
      LSKey m_lastKey;

      public LSKey FirstKey
      {
        get { return m_firstKey; }
        set
        {
          if (m_firstKey == value)
            return;
          m_firstKey = value;
        }
      }

      public LSKey LastKey
      {
        get { return m_lastKey; }
        set
        {
          if (m_lastKey == value)
            return;
          m_lastKey = value;
        }
      }
    }
    #endregion

    /// <summary>
    /// Appends ten fixed colours to the serialized palette that OnKeyPairCreated draws from.
    /// </summary>
    private void InitColors()
    {
      m_colorsInterval.Add(new Color32(240, 190, 190, 255));
      m_colorsInterval.Add(new Color32(240, 220, 190, 255));
      m_colorsInterval.Add(new Color32(190, 240, 190, 255));
      m_colorsInterval.Add(new Color32(250, 255, 140, 255));
      m_colorsInterval.Add(new Color32(150, 255, 240, 255));
      m_colorsInterval.Add(new Color32(170, 220, 255, 255));
      m_colorsInterval.Add(new Color32(180, 170, 255, 255));
      m_colorsInterval.Add(new Color32(240, 160, 255, 255));
      m_colorsInterval.Add(new Color32(250, 100, 240, 255));
      m_colorsInterval.Add(new Color32(250, 160, 130, 255));
    }




    /// <summary>
    /// The null checks only log and do not stop the later steps, including the event subscription
    /// at the end.
    /// </summary>
    private void OnEnable()
    {
      InitColors();
      m_keyPair = new List<KeyPair>();
      m_intervalAddEvent = new LSIntervalEvent();
      m_intervalSelectEvent = new LSIntervalEvent();
      m_intervalMoveEvent = new LSIntervalEvent();
      m_keyManager = GetComponent<LSKeyManager>();
      if (m_keyManager == null)
        Debug.LogError(" LSKeyManager Script not found");
      m_timelineControl = GetComponentInParent<LSTimelineControl>();
      if (m_timelineControl == null)
        Debug.LogError(" LSTimelineControl Script not found");
      m_keyManager.OnKeyPairCreated += OnKeyPairCreated;
	  }


    private void OnDestroy()
    {
      m_keyManager.OnKeyPairCreated -= OnKeyPairCreated;

    }

    /// <summary>
    /// Random.Range with integer bounds excludes the maximum, so the index stays inside the
    /// palette. The material is copied so that tinting one interval leaves the shared asset
    /// unchanged.
    /// </summary>
    private void OnKeyPairCreated(KeyPair p_keyPair)
    {
      int colorIndex = Random.Range(0, m_colorsInterval.Count);
      Material material = new Material(m_materialInterval);
      material.color = m_colorsInterval[colorIndex];
      m_keyPair.Add(p_keyPair);
      AddInterval(p_keyPair.FirstKey, p_keyPair.LastKey, "BLEU", m_shape, material);
    }

    #region ADD
    /// <summary>
    /// Add LSinterval
    /// </summary>
    /// <param name="p_key1"></param>
    /// <param name="p_key2"></param>
    public void AddInterval(LSKey p_key1, LSKey p_key2, string p_label, Mesh p_shape, Material p_material)
    {
      LSInterval interval = new LSInterval(p_key1, p_key2, p_label, p_shape,p_material);

      // Duplicates are found by frame, not by key identity: with an interval at frames 10–20,
      // another pair at 10 and 20 is dropped and no add event fires.
      if (!Intervals.Any(p_interval => p_interval.KeyStart.Frame == p_key1.Frame && p_interval.KeyEnd.Frame == p_key2.Frame))
      {
        Intervals.Add(interval);
        m_timelineControl.m_drawEnable = true;
        m_intervalAddEvent.Invoke(interval);
      }
    }
    #endregion
    #region EDIT
    /// <summary>
    /// Edit Interval if Intervel exist
    /// </summary>
    /// <param name="p_interval"></param>
    public void UpdateInterval(LSInterval p_interval)
    {
      // Matched by m_itemId, so p_interval can be a separate edited copy. The colour also goes
      // into the interval's material so the drawn mesh shows it.
      LSInterval interval = Intervals.Find(p_i => p_i.m_itemId == p_interval.m_itemId);
      interval.m_label.Value = p_interval.m_label.Value;
      interval.m_material.Value.color = p_interval.m_color.Value;
      interval.m_color.Value = p_interval.m_color.Value;
      m_timelineControl.m_drawEnable = true;
    }
    #endregion

    #region REMOVE

    /// <summary>
    /// Remove all intervals that reference the key
    /// </summary>
    /// <param name="p_key"></param>
    public void RefreshList(LSKey p_key)
    {
      Track track = p_key.Track;
      // ToList iterates over a snapshot, so removing from Intervals inside the loop is allowed.
      foreach (LSInterval interval in Intervals.ToList())
      {
        if (p_key == interval.KeyStart || p_key == interval.KeyEnd)
        {
          Debug.Log("CONTIGUOUS: " + track.m_contiguous.Value);
          // On a non-contiguous track both end keys are removed; on a contiguous track the end key
          // stays.
          if (!track.m_contiguous.Value)
          {
            m_keyManager.RefreshList(interval.KeyEnd);
            Debug.Log(interval.KeyEnd.Frame);
          }
          m_keyManager.RefreshList(interval.KeyStart);
          Debug.Log(interval.KeyEnd.Frame);
          m_timelineLabel.RemoveText(interval.ID);
          Intervals.Remove(interval);
        }
      }
    }

    /// <summary>
    /// Remove the intervals that reference the key;
    /// if the key joins two intervals, a new interval is created between their outer keys
    /// </summary>
    /// <param name="p_key"></param>
    public void RefreshContiguousList(LSKey p_key)
    {

      if (Intervals.Count == 1)
      {
        RefreshList(p_key);
      }
      else
      {
        List<LSInterval> intervals = Intervals.FindAll(p_i => p_key == p_i.KeyStart || p_key == p_i.KeyEnd);
        if (intervals.Count > 1)
        {
          LSKey firstKey = null;
          LSKey lastKey = null;
          // The interval starting at p_key supplies the outer end key, and the one ending there
          // supplies the outer start key. For example, intervals 10–20 and 20–30 with p_key at 20
          // give firstKey 10 and lastKey 30.
          foreach (LSInterval interval in intervals)
          {
            if (p_key == interval.KeyStart)
            {
              lastKey = interval.KeyEnd;
            }
            else
            {
              firstKey = interval.KeyStart;
            }
          }
          m_keyManager.RefreshList(p_key);
          Debug.Log(p_key.Frame);
          // Calls this class's own handler, so the bridging interval 10–30 is added before the
          // loop below. It does not reference p_key, so the loop keeps it while dropping 10–20 and
          // 20–30.
          OnKeyPairCreated(new KeyPair() { FirstKey = firstKey, LastKey = lastKey });
        }

        m_keyManager.RefreshList(p_key);
        Debug.Log(p_key.Frame);
        foreach (LSInterval interval in Intervals.ToList())
        {
          if (p_key == interval.KeyStart || p_key == interval.KeyEnd)
          {
            m_timelineLabel.RemoveText(interval.ID);
            Intervals.Remove(interval);
          }
        }
        Debug.Log("Intervals count: " + Intervals.Count);
      }
    }
    #endregion
  }

}
