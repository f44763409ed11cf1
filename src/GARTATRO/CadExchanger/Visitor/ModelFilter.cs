/*
 * Base for visitors that rebuild a model by swapping each part reference for a filtered copy
 * produced by the subclass's Filter. Entering an instance pushes it on a stack and leaving pops
 * it, so m_current is the innermost instance. Apply re-points that instance at the new part in
 * place. Parts reached outside any instance are collected as Roots. ProgressScope must be set
 * before SetProgressRange or a traversal.
 */
using System.Collections.Generic;
using cadex;

namespace GARTATRO.CadExchanger.Visitor
{
	public abstract class ModelFilter : ModelData_Model.VoidElementVisitor
	{
		public Base_ProgressScope ProgressScope { get; set; }

		public bool IsVerbose { get; set; }

		public IReadOnlyList<ModelData_Part> Roots => m_rootParts;

		private readonly List<ModelData_Part> m_rootParts;
		private readonly Stack<ModelData_Instance> m_instances;
		private readonly Dictionary<ModelData_Part, ModelData_Part> m_filteredParts;

		private ModelData_Instance m_current;

		protected ModelFilter()
		{
			m_rootParts = new List<ModelData_Part>();
			m_instances = new Stack<ModelData_Instance>();
			m_filteredParts = new Dictionary<ModelData_Part, ModelData_Part>();
			m_current = null;

			IsVerbose = false;
		}

		public void SetProgressRange(ModelData_Model p_model)
		{
			var counter = new ModelCounter();
			p_model.Accept(counter);

			ProgressScope.SetRange(0, counter.Parts);
		}

		public override bool VisitEnter(ModelData_Instance p_instance)
		{
			m_current = p_instance;
			m_instances.Push(p_instance);

			return true;
		}

		public override void VisitLeave(ModelData_Instance p_instance)
		{
			m_instances.Pop();
			m_current = m_instances.Count > 0 ? m_instances.Peek() : null;
		}

		public override void Apply(ModelData_Part p_part)
		{
			using var scope = new Base_ProgressScope(ProgressScope, 1);
			// A part already filtered under some instance is reused, so shared parts are filtered
			// once. Root parts skip this cache.
			if (m_filteredParts.ContainsKey(p_part) && m_current != null)
			{
				m_current.SetReference(m_filteredParts[p_part]);
			}
			else
			{
				var filteredPart = Filter(p_part);
				if (m_current != null)
				{
					m_filteredParts.Add(p_part, filteredPart);
					m_current.SetReference(filteredPart);
				}
				else
				{
					m_rootParts.Add(filteredPart);
				}
			}
		}

		protected abstract ModelData_Part Filter(ModelData_Part p_part);
	}
}
