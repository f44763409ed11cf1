using UnityEngine;

namespace GARTATRO.CadEx.Data
{
    /// <summary>
    /// The objects an import made, with the data it was asked for.
    /// </summary>
    public struct ImportResult
    {
        public GameObject model;
        public GameObject drawing;
        private readonly ImportData m_data;

        public ImportResult(ImportData p_data)
        {
            m_data = p_data;
            model = null;
            drawing = null;
        }

        public bool HasData(ImportData p_data)
        {
            return (m_data & p_data) == p_data;
        }

        public bool IsEmpty()
        {
            return model == null && drawing == null;
        }
    }
}
