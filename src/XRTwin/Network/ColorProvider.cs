using System.Collections.Generic;
using System.Linq;

namespace XRTwin.Network
{
    /// <summary>
    /// The network palette; a colour is available while no user of the registry wears it.
    /// </summary>
    public class ColorProvider
    {
        private readonly ColorInfo[] m_pallet;
        private readonly IReadOnlyClientRegistry m_registry;

        public IReadOnlyList<ColorInfo> Pallet => m_pallet;

        public ColorProvider(IEnumerable<ColorInfo> p_pallet, IReadOnlyClientRegistry p_registry)
        {
            m_pallet = (p_pallet ?? Enumerable.Empty<ColorInfo>()).ToArray();
            m_registry = p_registry;
        }

        public ColorInfo[] GetAllAvailable()
        {
            HashSet<string> l_used = new HashSet<string>(m_registry.Clients.Select(p_client => p_client.color).Where(p_ref => !string.IsNullOrEmpty(p_ref)));
            return m_pallet.Where(p_color => !l_used.Contains(p_color.Ref)).ToArray();
        }

        /// <summary>
        /// When every colour is worn, the first of the palette is shared.
        /// </summary>
        public ColorInfo GetFirstAvailable()
        {
            ColorInfo[] l_available = GetAllAvailable();
            return l_available.Length > 0 ? l_available[0] : m_pallet.FirstOrDefault();
        }

        /// <summary>
        /// An unknown Ref gives the default colour info.
        /// </summary>
        public ColorInfo GetColorInfo(string p_ref)
        {
            return m_pallet.FirstOrDefault(p_color => p_color.Ref == p_ref);
        }
    }
}
