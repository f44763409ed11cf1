/*
 * Flat model: integer indexing returns the list element, or null past the end, and InitializeModel
 * passes each item to SetIndex with one shared running counter.
 */
namespace GARTATRO.Utility.Data
{
    public abstract class DataModel : AbstractModel<IData>
    {
        #region Properties

        public override IData this[int p_index] => p_index < m_data.Count ? m_data[p_index] : null;

        #endregion Properties

        #region Protected methods

        protected void InitializeModel()
        {
            var l_index = 0;
            foreach (var data in m_data)
            {
                SetIndex(data, ref l_index);
            }
        }

        #endregion Protected method
    }
}
