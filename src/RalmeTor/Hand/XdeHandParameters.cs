using System.Threading.Tasks;
using System.Linq;
using UnityEngine;

using xde;
using xde.client;
using xde.unity.math;
using xde_types;
using xde_types.hand;

using RalmeTor.Core;
using RalmeTor.Core.Component;

using Zenject;
using RalmeTor.Hand.Component;

namespace RalmeTor.Hand
{
	/// <summary>
	/// Component of the Xde Hand to exchange parameters to XSM.
	/// This component implements IXdeEditorBehaviour for its properties editors.
	/// Can also be used to generate a xml or a drf file from XSM.
	/// Note: All the hand specifcations must be given in standard international units.
	/// </summary>
	[AddComponentMenu ("XDE/Hand/Xde Hand Parameters")]
	public class XdeHandParameters : XdeBehaviour, IXdeEditorBehaviour 
	{
		[Inject]
		private UCHandParameters m_component;
		UCHandParameters m_component_for_resolve = null;

		/// <summary>
		/// Returns the networked component, concealed, but must be known for export properties in editors.
		/// </summary>
		public override IUnityComponent UnityComponent { get { return m_component; } }

		/// <summary>
		/// Injected component used at runtime, as opposed to ComponentForResolve, which exists only
		/// after a resolve call.
		/// </summary>
		public UCHandParameters Component { get { return m_component; } }
		public UCHandParameters ComponentForResolve { get { return m_component_for_resolve; } }

		[Inject]
		private void Register ()
		{
			if (EnabledInHierarchy(this))
				m_component.RegisterBehaviour(this);
		}
		public IUnityEditorComponent GetComponentForResolve()
		{
			m_component_for_resolve = new UCHandParameters ();
			m_component_for_resolve.RegisterBehaviour (this);
			return m_component_for_resolve;
		}
		public IClientComponent GetClientComponentForResolve()
		{
			return m_component_for_resolve.ClientComponent;
		}

		/// <summary>
		/// Checks the hand is left if true, right if false.
		/// </summary>
		public bool isLeft = false;

		/// <summary>
		/// Serializable so Unity shows and stores the nested hand description in the inspector.
		/// </summary>
		[System.Serializable]
		public class UnityHandParameters
		{
			/// <summary>
			/// Does the palm_root displacement to the hand root.
			/// </summary>
			public Displacement hPalmRoot;

			/// <summary>
			/// The palm radius in meters.
			/// </summary>
			public double palmRadius;

			/// <summary>
			/// The palm mass in Kg.
			/// </summary>
			public double palmMass;

			/// <summary>
			/// Describes a hand in the common format (serializable and XSM ready).
			/// </summary>
			/// <returns>The equivalent common hand_parameters.</returns>
			public hand_parameters FromUnityToXsmParams()
			{
                // Builds a new XSM parameter set; the Unity fields are only read.
                hand_parameters hand = new hand_parameters();
// Don't forget to convert the displacement to standard international units (meters, radians)
                hand.H_palm_root = Displacementd.CastAndNormalize (hPalmRoot);
				hand.palm_radius = palmRadius;
				hand.palm_mass = palmMass;
				hand.fingers = new XSMList<finger_parameters>();

				// Fingers
				for (int i = 0; i < fingers.Length; ++i)
				{
                    finger_parameters finger = new finger_parameters();
// Don't forget to convert the displacement to standard international units (meters, radians)
                    finger.H_finger_palm = Displacementd.CastAndNormalize (fingers[i].hFingerPalm);
                    finger.finger_bones = new XSMList<finger_bone_parameters>();
					// Bones
					for (int j = 0; j < fingers[i].fingerBones.Length; ++j)
					{
						finger_bone_parameters fingerBone = new finger_bone_parameters();
						fingerBone.length = fingers[i].fingerBones[j].length;
						fingerBone.radius = fingers[i].fingerBones[j].radius;
						fingerBone.mass = fingers[i].fingerBones[j].mass;
						finger.finger_bones.Add(fingerBone);
					}

					hand.fingers.Add(finger);
				}

				return hand;
			}

			/// <summary>
			/// Describes a hand in a Unity format.
			/// </summary>
			/// <param name="handParams">Hand Parameters of xml.</param>
			public void FromXsmToUnityParams(hand_parameters handParams)
			{
				// The reverse direction writes into the existing fingers arrays without resizing
				// them. The incoming data must have no more than 5 fingers and 4 bones per finger,
				// matching the array sizes, or an index exception is thrown.
				hPalmRoot = (Displacement) handParams.H_palm_root;
				palmRadius = handParams.palm_radius;
				palmMass = handParams.palm_mass;

				// Fingers or bones beyond the incoming counts keep their old values.
				for (int i = 0; i < handParams.fingers.Count; ++i)
				{
					fingers[i].hFingerPalm = (Displacement) handParams.fingers[i].H_finger_palm;

					for (int j = 0; j < handParams.fingers[i].finger_bones.Count; ++j)
					{
						fingers[i].fingerBones[j].length = handParams.fingers[i].finger_bones[j].length;
						fingers[i].fingerBones[j].radius = handParams.fingers[i].finger_bones[j].radius;
						fingers[i].fingerBones[j].mass = handParams.fingers[i].finger_bones[j].mass;
					}
				}
			}

			/// <summary>
			/// Contains the displacement of each finger palms to hand root.
			/// </summary>
			public UnityFingerParameters[] fingers = new UnityFingerParameters[5];
		}

		/// <summary>
		/// By default there are 5 fingers of 4 bones each, giving 20 bone entries per hand.
		/// </summary>
		[System.Serializable]
		public class UnityFingerParameters
		{
			/// <summary>
			/// Contains the displacements of the finger palm to hand root.
			/// </summary>
			public Displacement hFingerPalm;

			/// <summary>
			/// Contains the parameters of each finger bones.
			/// </summary>
			/// <remarks>
			/// In count of 4, it can be extended to generic ones.
			/// </remarks>
			public UnityFingerBoneParameters[] fingerBones = new UnityFingerBoneParameters[4];
		}

		[System.Serializable]
		public class UnityFingerBoneParameters
		{
			public double radius;
			public double length;
			public double mass;
		}

		/// <summary>
		/// The internal hand parameters specification.
		/// </summary>
		public UnityHandParameters internalParams;

		/// <summary>
		/// The Hand Xml Specification file (*.xml).
		/// If the file exists, the data is used to generate the hand instead the internal parameters.
		/// If the file doesn't exist, you may generate it with the dedicated button.
		/// </summary>
		[HideInInspector]
		public string xmlFile = "";

		/// <summary>
		/// The Hand Parameter Recorder file (*.drf).
		/// If the recorder mode is set to "RECORDER", the job is done and this filename is used to record the file.
		/// Note that some kind of player of this file doesn't exist (use the LEAP_MODE instead!).
		/// </summary>
		[HideInInspector]
		public string drfFile = "";

		/// <summary>
		/// The generator mode:
		/// PARAMS uses the Unity internal params
		/// XML uses the xmlFile
		/// LEAP uses the xmlFile generated by the LEAP Device
		/// RECORDER uses the xmlFile generated by the LEAP Device to generate also the drfFile
		/// </summary>
		public hand_parameters_generator generatorMode;

		/// <summary>
		/// The drf hand id set from the LEAP Device.
		/// </summary>
		[HideInInspector]
		public int drfHandId;

		/// <summary>
		/// Generates the hand parameters from file (xml or drf) or at least copies internal params.
		/// Call this method when you want to downlaod the change of parameters.
		/// </summary>
		public async void UpdateParams()
		{
			await UpdateParamsAsync();
		}

		/// <summary>
		/// Generates the hand parameters from file (xml or drf) or at least copies internal params.
		/// Call this method when you want to downlaod the change of parameters.
		/// </summary>
		public async Task UpdateParamsAsync()
		{
			// Does nothing when injection has not provided a component.
			if (m_component != null)
				await m_component.UpdateParamsAsync ();
		}
	}
}
