using UnityEngine;

using xde;
using RalmeTor.Core;

namespace RalmeTor.Hand
{
	/// <summary>
	/// A Hand Skinning which is dedicated to use a Parametric Hand as a skeleton skinning kind of idiom.
	/// Can also be used with a Mitten Hand, if a Syntheic Skeleton Tracker is set.
	/// </summary>
	[AddComponentMenu ("XDE/Hand/Hand Skinning")]
	public class XdeHandSkinning : XdeSkinning
	{
		/// <summary>
		/// The skeleton to set. Can handle all the 16 bones of a Parametric components (palm + 15 other bones).
		/// Link to the Parametric Hand.
		/// </summary>
		public XdeParametricHand skeleton;

		/// <summary>
		/// Reset is an editor callback, so a fresh component gets its 16 empty bone slots.
		/// </summary>
		void Reset()
		{
			InitSkinBones();
		}

		/// <summary>
		/// Inits the skin bones list size.
		/// </summary>
		public override void InitSkinBones()
		{
			// An existing list is kept so bones already assigned are not lost; the Clear below
			// only runs on an empty list.
			if (skinBones.Count > 0)
				return;

			skinBones.Clear();
			// 16 slots means the palm plus 5 fingers of 3 bones each, the same order as
			// InitSkeletonBones.
			for (int i = 0; i < 16; i++)
				skinBones.Add(null);
		}

		/// <summary>
		/// Internal init of the skeleton bones.
		/// </summary>
		public override void InitSkeletonBones()
		{
			// The index order must match skinBones: palm first, then thumb, index, middle, annular
			// and little, each numbered 1 to 3.
			skeletonBones.Clear();
			if (skeleton == null)
				return;

			// Find returns null for a missing child, so a missing bone leaves a null entry and the
			// indices of later bones do not shift.
			skeletonBones.Add(skeleton.transform.Find("palm"));
			skeletonBones.Add(skeleton.transform.Find("thumb_1"));
			skeletonBones.Add(skeleton.transform.Find("thumb_2"));
			skeletonBones.Add(skeleton.transform.Find("thumb_3"));

			skeletonBones.Add(skeleton.transform.Find("index_1"));
			skeletonBones.Add(skeleton.transform.Find("index_2"));
			skeletonBones.Add(skeleton.transform.Find("index_3"));

			skeletonBones.Add(skeleton.transform.Find("middle_1"));
			skeletonBones.Add(skeleton.transform.Find("middle_2"));
			skeletonBones.Add(skeleton.transform.Find("middle_3"));

			skeletonBones.Add(skeleton.transform.Find("annular_1"));
			skeletonBones.Add(skeleton.transform.Find("annular_2"));
			skeletonBones.Add(skeleton.transform.Find("annular_3"));

			skeletonBones.Add(skeleton.transform.Find("little_1"));
			skeletonBones.Add(skeleton.transform.Find("little_2"));
			skeletonBones.Add(skeleton.transform.Find("little_3"));
		}

	}
}
