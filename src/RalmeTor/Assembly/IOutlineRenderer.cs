using UnityEngine;

namespace RalmeTor.Assembly
{
	/// <summary>
	/// Common interface to all the Renderers for Mesh Outliners.
	/// </summary>
	public interface IOutlineRenderer
	{
		/// <summary>
		/// Enable or disable the outlines.
		/// </summary>
		/// <param name="enable">whether Outlines are enable or not</param>
		void Enable(bool enable);

		/// <summary>
		/// Set the color of the lines that draw the outlines.
		/// </summary>
		/// <param name="color">the color of the lines</param>
		void SetLineColor(Color color);

		/// <summary>
		/// Set the thickness of the lines that draw the outlines in pixels.
		/// </summary>
		/// <param name="thickness">the thickness of the lines in pixels</param>
		void SetLineThickness(float thickness);

		/// <summary>
		/// Add the outline to a given (parent) GameObject.
		/// </summary>
		/// <param name="go">the GameObject to outline</param>
		bool AddOutline(GameObject go);

		/// <summary>
		/// Remove the outline of a given (parent) GameObject.
		/// </summary>
		/// <param name="go">the GameObject to remove outline</param>
		bool RemoveOutline(GameObject go);

		/// <summary>
		/// Remove all outlines.
		/// </summary>
		void RemoveAllOutlines();
	}
}
