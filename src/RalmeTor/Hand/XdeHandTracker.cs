/*
 * Builds the table that pairs each bone index reported by a skeleton device with a bone name that
 * starts with the hand side. UpdateBoneMapping reads the side from the target skeleton's hand
 * parameters. It then replaces boneMapping with one of five fixed layouts, chosen by device type.
 * Finger names run Thumb, Index, Middle, Annular and Little, each numbered 0 to 3 where the layout
 * maps every joint.
 */
using System.Collections.Generic;
using UnityEngine;

using xde_types;
using RalmeTor.Core;

namespace RalmeTor.Hand
{
	/// <summary>
	/// A Hand Tracker dedicated to a Parametric or Mitten Hand
	/// </summary>
	[AddComponentMenu ("XDE/Hand/Xde Hand Tracker")]
	public class XdeHandTracker : XdeSkeletonTracker
	{
		/// <summary>
		/// Each call throws away the previous table, so the mapping reflects only the latest device
		/// type and hand side.
		/// </summary>
		public override void UpdateBoneMapping(XdeSkeletonDevice.SkeletonDeviceType deviceType)
		{
			// Every case below assigns a new list, so Clear only empties the list object held
			// before the call; any other holder of that old list sees it emptied.
			boneMapping.Clear();

			XdeParametricHand parametricHand = targetSkeleton as XdeParametricHand;
			// Left is chosen only when the target is a parametric hand whose parameters are set
			// and flagged left. A mitten hand, a missing target or missing parameters all give
			// false, so their bone names start with Right.
			bool isLeft = parametricHand != null && parametricHand.parameters != null && parametricHand.parameters.isLeft;
			// The trailing space separates the side from the bone name, for example "Left " plus
			// "Palm" gives "Left Palm".
			string handName = (targetSkeleton != null && isLeft) ? "Left " : "Right ";

			switch (deviceType)
			{
				// Leap indices start at 1 for the palm and run without gaps to 21, so every bone
				// sits one index higher than in the default layout.
				case XdeSkeletonDevice.SkeletonDeviceType.LEAP:
					boneMapping = new List<PairIntString>() 
					{
						new PairIntString(1, handName + "Palm"),
						// Thumb
						new PairIntString(2, handName + "Thumb 0"),
						new PairIntString(3, handName + "Thumb 1"),
						new PairIntString(4, handName + "Thumb 2"),
						new PairIntString(5, handName + "Thumb 3"),
						// Index
						new PairIntString(6, handName + "Index 0"),
						new PairIntString(7, handName + "Index 1"),
						new PairIntString(8, handName + "Index 2"),
						new PairIntString(9, handName + "Index 3"),
						// Middle
						new PairIntString(10, handName + "Middle 0"),
						new PairIntString(11, handName + "Middle 1"),
						new PairIntString(12, handName + "Middle 2"),
						new PairIntString(13, handName + "Middle 3"),
						// Ring
						new PairIntString(14, handName + "Annular 0"),
						new PairIntString(15, handName + "Annular 1"),
						new PairIntString(16, handName + "Annular 2"),
						new PairIntString(17, handName + "Annular 3"),
						// Pinky
						new PairIntString(18, handName + "Little 0"),
						new PairIntString(19, handName + "Little 1"),
						new PairIntString(20, handName + "Little 2"),
						new PairIntString(21, handName + "Little 3")
					};
					break;
				// Same numbering as the default case, with the palm at 0 and the twenty finger
				// bones at 1 to 20.
				case XdeSkeletonDevice.SkeletonDeviceType.ZOOMIERS:
					boneMapping = new List<PairIntString>() 
					{
						new PairIntString(0, handName + "Palm"),
						// Thumb
						new PairIntString(1, handName + "Thumb 0"),
						new PairIntString(2, handName + "Thumb 1"),
						new PairIntString(3, handName + "Thumb 2"),
						new PairIntString(4, handName + "Thumb 3"),
						// Index
						new PairIntString(5, handName + "Index 0"),
						new PairIntString(6, handName + "Index 1"),
						new PairIntString(7, handName + "Index 2"),
						new PairIntString(8, handName + "Index 3"),
						// Middle
						new PairIntString(9, handName + "Middle 0"),
						new PairIntString(10, handName + "Middle 1"),
						new PairIntString(11, handName + "Middle 2"),
						new PairIntString(12, handName + "Middle 3"),
						// Ring
						new PairIntString(13, handName + "Annular 0"),
						new PairIntString(14, handName + "Annular 1"),
						new PairIntString(15, handName + "Annular 2"),
						new PairIntString(16, handName + "Annular 3"),
						// Pinky
						new PairIntString(17, handName + "Little 0"),
						new PairIntString(18, handName + "Little 1"),
						new PairIntString(19, handName + "Little 2"),
						new PairIntString(20, handName + "Little 3")
					};
					break;
				// Only six entries: the palm at 1 and the "3" joint of each finger at 2 to 6, from
				// Thumb 3 to Little 3. Joints 0 to 2 of every finger get no mapping with this
				// device.
				case XdeSkeletonDevice.SkeletonDeviceType.PRIME:
					boneMapping = new List<PairIntString>() 
					{
						new PairIntString(1, handName + "Palm"),
						// Thumb
						new PairIntString(2, handName + "Thumb 3"),
						// Index
						new PairIntString(3, handName + "Index 3"),
						// Middle
						new PairIntString(4, handName + "Middle 3"),
						// Ring
						new PairIntString(5, handName + "Annular 3"),
						// Pinky
						new PairIntString(6, handName + "Little 3")
					};
					break;
				// Controller indices skip 6, 11, 16 and 21, so each finger starts five after the
				// previous one: Thumb 0 at 2, Index 0 at 7, Middle 0 at 12, Annular 0 at 17 and
				// Little 0 at 22.
				case XdeSkeletonDevice.SkeletonDeviceType.CONTROLLER:
					boneMapping = new List<PairIntString>() 
					{
						new PairIntString(1, handName + "Palm"),
						// Thumb
						new PairIntString(2, handName + "Thumb 0"),
						new PairIntString(3, handName + "Thumb 1"),
						new PairIntString(4, handName + "Thumb 2"),
						new PairIntString(5, handName + "Thumb 3"),
						// Index
						new PairIntString(7, handName + "Index 0"),
						new PairIntString(8, handName + "Index 1"),
						new PairIntString(9, handName + "Index 2"),
						new PairIntString(10, handName + "Index 3"),
						// Middle
						new PairIntString(12, handName + "Middle 0"),
						new PairIntString(13, handName + "Middle 1"),
						new PairIntString(14, handName + "Middle 2"),
						new PairIntString(15, handName + "Middle 3"),
						// Ring
						new PairIntString(17, handName + "Annular 0"),
						new PairIntString(18, handName + "Annular 1"),
						new PairIntString(19, handName + "Annular 2"),
						new PairIntString(20, handName + "Annular 3"),
						// Pinky
						new PairIntString(22, handName + "Little 0"),
						new PairIntString(23, handName + "Little 1"),
						new PairIntString(24, handName + "Little 2"),
						new PairIntString(25, handName + "Little 3")
					};
					break;
				// Any other device type falls back to zero-based indices, with the palm at 0 and
				// Little 3 at 20, 21 entries in all.
				default:
					boneMapping = new List<PairIntString>() 
					{
						new PairIntString(0, handName + "Palm"),
						// Thumb
						new PairIntString(1, handName + "Thumb 0"),
						new PairIntString(2, handName + "Thumb 1"),
						new PairIntString(3, handName + "Thumb 2"),
						new PairIntString(4, handName + "Thumb 3"),
						// Index
						new PairIntString(5, handName + "Index 0"),
						new PairIntString(6, handName + "Index 1"),
						new PairIntString(7, handName + "Index 2"),
						new PairIntString(8, handName + "Index 3"),
						// Middle
						new PairIntString(9, handName + "Middle 0"),
						new PairIntString(10, handName + "Middle 1"),
						new PairIntString(11, handName + "Middle 2"),
						new PairIntString(12, handName + "Middle 3"),
						// Ring
						new PairIntString(13, handName + "Annular 0"),
						new PairIntString(14, handName + "Annular 1"),
						new PairIntString(15, handName + "Annular 2"),
						new PairIntString(16, handName + "Annular 3"),
						// Pinky
						new PairIntString(17, handName + "Little 0"),
						new PairIntString(18, handName + "Little 1"),
						new PairIntString(19, handName + "Little 2"),
						new PairIntString(20, handName + "Little 3")
					};
					break;
			}
		}
	}
}
