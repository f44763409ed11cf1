using System;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
	/// <summary>
	/// A simple tool to check wthen the size of a rect transform change
	/// </summary>
    public class HandleRectTransformResize : MonoBehaviour
	{
		/// <summary>
		/// Raised on every size change, including those during layout rebuilds, so handlers should
		/// be cheap.
		/// </summary>
		public event Action RectTransformResized;

		/// <summary>
		/// Call by unity when the rect transform change
		/// </summary>
		void OnRectTransformDimensionsChange()
		{
			// Unity can call this before any listener is added, so the null check is needed.
			if (RectTransformResized != null)
				RectTransformResized.Invoke();
		}
    }
}
