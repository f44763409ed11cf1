using UnityEngine;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// Outlines the child named "Mark" of each part not yet placed and each keypoint not yet used
    /// in a placing step, and removes the outline once that part is placed or keypoint used.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Guide/Xde Asb Mark")]
    public class AsbMark : XdeAsbOutline
    {

        /// <summary>
        /// Update the visual guides.
        /// </summary>
        /// <param name="step"> Current assembly step. </param>
        public override void UpdateVisualGuide(XdeAsbStep step)
        {
            
            //check the type of component of the step to split the behaviour according to the existing types
            if (step.GetType() == typeof(XdeAsbPlacing))
            {
                XdeAsbPlacing placing = step as XdeAsbPlacing;

                //We will get the parts and pass them to the mark by just getting the marks that it has
                for (int i = 0; i < placing.Parts.Count; i++)
                {
                    // Only a direct child named "Mark" is found; objects without one get no
                    // outline.
                    Transform abc = placing.Parts[i].transform.Find("Mark");

                    //only add the mark on the corresponded parts and if its not placed!    
                    if (abc != null && !placing.Parts[i].isPlaced)
                    {
                        //tell the renderer to add the outline of that mark
                        outlineRenderer.AddOutline(abc.gameObject);
                    }
                    //else if its not null but its done then we clear it (2 in 1 every step update clears already defined marks and sets the new ones)
                    else if (abc != null && placing.Parts[i].isPlaced)
                    {
                        //tell the renderer to remove outline of the mark because its done
                        outlineRenderer.RemoveOutline(abc.gameObject);
                    }
                }

                //same procedure above for the keypoints
                for (int i = 0; i < placing.keypoints.Count; i++)
                {
                    Transform abc = placing.keypoints[i].transform.Find("Mark");

                    //only add the mark on the corresponded keypoints and if its not already done
                    if (abc != null && !placing.keypoints[i].isUsed)
                    {
                        //tell the renderer to add the outline of that mark
                        outlineRenderer.AddOutline(abc.gameObject);
                    }
                    //else if its not null but its done then we clear it (2 in 1 every step update clears already defined marks and sets the new ones)
                    else if (abc != null && placing.keypoints[i].isUsed)
                    {
                        //tell the renderer to remove outline of the mark because its done
                        outlineRenderer.RemoveOutline(abc.gameObject);
                    }
                }
            }
            
        }

        /// <summary>
        /// Clear visual guides.
        /// </summary>
        /// <param name="step"> Current assembly step. </param>
        public override void Clear(XdeAsbStep step)
        {
            //check the type of component of the step to split the behaviour according to the existing types
            if (step.GetType() == typeof(XdeAsbPlacing))
            {
                XdeAsbPlacing placing = step as XdeAsbPlacing;

                //same explanation as above, set to parts and keypoints
                for (int i = 0; i < placing.Parts.Count; i++)
                {
                    Transform mark = placing.Parts[i].transform.Find("Mark");

                    //remove the mark of every part that has one
                    if (mark != null)
                    {
                        //tell the renderer to remove the outline of that mark
                        outlineRenderer.RemoveOutline(mark.gameObject);
                    }
                }

                //same procedure above for the keypoints
                for (int i = 0; i < placing.keypoints.Count; i++)
                {
                    Transform mark = placing.keypoints[i].transform.Find("Mark");

                    //remove the mark of every keypoint that has one
                    if (mark != null)
                    {
                        //tell the renderer to remove the outline of that mark
                        outlineRenderer.RemoveOutline(mark.gameObject);
                    }
                }
            }
        }
    }
}
