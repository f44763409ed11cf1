#pragma warning disable 108

using System.Collections.Generic;
using ArrayList = System.Collections.Generic.List<object>;
using xde.unity.math;
using almedor.serialization.msgpack;

namespace xde_types
{
}
