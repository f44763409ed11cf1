using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Calnelix.Serialization.Core
{
  /// <summary>
  /// In a calnelix scene, there is
  /// 1 or more views: camera colors, overlays, etc
  /// 1 or more models: the published information
  /// </summary>
  [ProtoContract]
  public class Scene
  {
    [ProtoMember(1)]
    public List<View> Views { get; set; } = new List<View>();

    /// <summary>
    /// Initialized dictionaries read back empty, not null, when nothing was saved.
    /// </summary>
    [ProtoMember(2)]
    public Dictionary<Guid, ObjectModel> MeshesRepository { get; set; } = new Dictionary<Guid, ObjectModel>();

    [ProtoMember(3)]
    public Dictionary<Guid, MaterialBase> MaterialRepository { get; set; } =
            new Dictionary<Guid, MaterialBase>();
    }
}
