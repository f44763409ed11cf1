/*
 * Protobuf container for a list of labels and the display mode applied to them.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Calnelix.Serialization.Core
{
  [ProtoContract]
public class LabelsData
  {
    [ProtoMember(1)]
    public List<Label> LabelsList { get; set; }

    [ProtoMember(2)]
    public LabelDisplayTypeEnum LabelsDisplayType { get; set; }
  }
}
