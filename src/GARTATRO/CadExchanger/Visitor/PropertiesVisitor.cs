/*
 * Collects a property table into a PropertiesData as name and value strings, with one Apply
 * overload per value type. ClaimData returns what was gathered and starts a fresh, empty
 * collection, so one visitor can serve several tables in turn.
 */
using cadex;
using System.Globalization;
using GARTATRO.CadEx.Data;

namespace GARTATRO.CadExchanger.Visitor
{
	public class PropertiesVisitor : ModelData_PropertyTable.Visitor
	{
		private GARTATRO.CadEx.Data.PropertiesData m_properties;

		public PropertiesVisitor() : base()
		{
			m_properties = new GARTATRO.CadEx.Data.PropertiesData();
		}

		public override void Apply(Base_UTF16String p_name, int p_value)
		{
			m_properties.Add(p_name.ToString(), p_value.ToString());
		}
		public override void Apply(Base_UTF16String p_name, long p_value)
		{
			m_properties.Add(p_name.ToString(), p_value.ToString());
		}
		/// <summary>
		/// Invariant culture keeps '.' as the decimal separator, so 1.5 is stored as "1.5" even
		/// where the current culture would write "1,5".
		/// </summary>
		public override void Apply(Base_UTF16String p_name, float p_value)
		{
			m_properties.Add(p_name.ToString(), p_value.ToString(CultureInfo.InvariantCulture));
		}
		public override void Apply(Base_UTF16String p_name, double p_value)
		{
			m_properties.Add(p_name.ToString(), p_value.ToString(CultureInfo.InvariantCulture));
		}
		public override void Apply(Base_UTF16String p_name, ModelData_PropertyTable.TimeType p_value)
		{
			m_properties.Add(p_name.ToString(), p_value.ToString());
		}
		public override void Apply(Base_UTF16String p_name, Base_UTF16String p_value)
		{
			m_properties.Add(p_name.ToString(), p_value.ToString());
		}
		public override void Apply(Base_UTF16String p_name, ModelData_Point p_value)
		{
			m_properties.Add(p_name.ToString(), p_value.ToString());
		}
		public override void Apply(Base_UTF16String p_name, ModelData_Box p_value)
		{
			m_properties.Add(p_name.ToString(), p_value.ToString());
		}
		/// <summary>
		/// Swapping in a new instance means later visits never change the object already returned.
		/// </summary>
		public GARTATRO.CadEx.Data.PropertiesData ClaimData()
		{
			PropertiesData properties = m_properties;
			m_properties = new PropertiesData();
			return properties;
		}
	}
}
