/*
 * Sends graphics publication settings through the scene manager's client. At Start it subscribes a
 * handler to OnPostConfiguration, so the settings are pushed only after configuration: the publish
 * period, only if it is positive, and then the compression level. Each setter stores the value in
 * its field before awaiting the client call, so the field holds the requested value even if the
 * call has not finished or fails.
 */
using System;
using System.Threading.Tasks;

using UnityEngine;
using Zenject;

namespace RalmeTor.Core
{
  [AddComponentMenu("XDE/Xde Bandwidth Control")]
  public class XdeBandwidthControl : MonoBehaviour
  {
    [Inject]
    XsmSceneManager m_manager;

    [Tooltip("Graphical publication period (ms)")]
    public double publishPeriod ;
    [Bounds(0,3,"Compression level, between 0 and 3")]
    public int compressionLevel;

    public void Start()
    {
      m_manager.OnPostConfiguration += async ()=> {
        // A period of zero or less is not sent at all, while the compression level is always sent.
        if (publishPeriod > 0)
          await SetPublishPeriodAsync(publishPeriod);
        await SetPublishCompressionLevelAsync(compressionLevel);
        };
    }

    public async Task SetPublishPeriodAsync(double value)
    {
      publishPeriod = value;
      await m_manager.Client.SET_PUBLISH_PERIOD_MSAsync(value);
    }
    public async void SetPublishPeriod(double value)
    {
      await SetPublishPeriodAsync(value);
    }
    public async Task SetPublishCompressionLevelAsync(int level)
    {
      compressionLevel = level;
      await m_manager.Client.SET_PUBLISH_COMPRESSION_LEVELAsync(level);
    }
    public async void SetPublishCompressionLevel(int level)
    {
      await SetPublishCompressionLevelAsync(level);
    }
  }
}
