#pragma warning disable 108

namespace xde_types
{

}
