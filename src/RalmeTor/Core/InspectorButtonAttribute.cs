using System;
using UnityEngine;

namespace RalmeTor.Core
{
	/// <summary>
	/// 	Attribute for showing buttons in the inspector.
	/// </summary>
	[AttributeUsageAttribute ( System.AttributeTargets.Field ) ]
	public class InspectorButtonAttribute : PropertyAttribute
	{
		/// <summary>
		/// 	The callback method's name.
		/// </summary>
		public readonly string			callbackMethod;
		/// <summary>
		/// 	The condition of activation.
		/// </summary>
		public readonly BUTTON_CONDITION		cond;
		/// <summary>
		/// 	Name of the condition method.
		/// </summary>
		public readonly string			conditionMethod;

		/// <summary>
		/// 	Initializes a new instance of the <see cref="InspectorButtonAttribute"/> class.
		/// </summary>
		/// <param name='callbackMethod'>
		/// 	The callback method which will be invoked when the button is pressed.
		/// </param>
		/// <param name='cond'>
		/// 	A <see cref="BUTTON_CONDITION"/>, representing the condition for the button to appear.
		/// </param>
		public InspectorButtonAttribute ( string callbackMethod, BUTTON_CONDITION cond = BUTTON_CONDITION.NONE )
		{
			// With a fixed condition there is no condition method, so conditionMethod stays null.
			this.callbackMethod		= callbackMethod;
			this.cond				= cond;
			this.conditionMethod	= null;
		}

		/// <summary>
		/// 	Initializes a new instance of the <see cref="InspectorButtonAttribute"/> class.
		/// </summary>
		/// <param name='callbackMethod'>
		/// 	The callback method which will be invoked when the button is pressed.
		/// </param>
		/// <param name='conditionMethod'>
		/// 	A method name, returning a boolean which represents the button's displayability.
		/// </param>
		public InspectorButtonAttribute ( string callbackMethod, string conditionMethod )
		{
			this.callbackMethod		= callbackMethod;
			// Supplying a method name always selects CUSTOM, and the named method then decides
			// whether the button is shown.
			this.cond				= BUTTON_CONDITION.CUSTOM;
			this.conditionMethod	= conditionMethod;
		}
	}

}//EoNamespace
