#pragma warning disable 108

using System.Collections.Generic;
using ArrayList = System.Collections.Generic.List<object>;
using xde.unity.math;
using xde.uri.wamp.core;
using almedor.serialization.msgpack;

namespace xde_types
{
}
