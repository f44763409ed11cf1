/*
 * Tracks an ordered list of steps, each flagged empty or filled, plus the index of the selected
 * step. A step's depth is the number of filled steps before it, and GetStepForDepth and
 * GetDepthForStep convert between depth and index. Init must run before navigation: it seeds or
 * prunes steps, keeps at least one, and selects the first. Add, Delete and the TryMove methods
 * then work around the current selection.
 */
using System.Collections.Generic;
using System;

namespace XRTwin.UI
{
    public class StepController
    {
        private readonly List<bool> m_areStepsEmpty;
        /// <summary>
        /// -1 means nothing is selected yet; Init sets it to 0.
        /// </summary>
        private int m_currentId = -1;
        
        public int Count => m_areStepsEmpty?.Count ?? 0;
        
        public int CurrentId
        {
            get => m_currentId;
            private set
            {
                // Throws instead of clamping, so callers check bounds first, as TryMoveNext and
                // TryMovePrev do.
                if (value < m_areStepsEmpty.Count && value >= 0)
                {
                    m_currentId = value;
                }
                else
                {
                    throw new Exception("CurrentId step out of range " + value);
                }
            }
        }
        
        public int CurrentDepth => GetDepthForStep(CurrentId);
        public bool IsCurrentEmpty => IsStepEmpty(CurrentId);

        public StepController()
        {
            m_areStepsEmpty = new List<bool>();
        }

        /// <summary>
        /// p_number is used only while the list is empty; later calls keep the existing steps and
        /// remove only the empty ones.
        /// </summary>
        public void Init(int p_number = 0)
        {
            if (m_areStepsEmpty.Count != 0)
            {
                // Clear empty steps
                RemoveEmptySteps();
            }
            else
            {
                for (int i = 0; i < p_number; i++)
                {
                    m_areStepsEmpty.Add(false);
                }
            }
            
            // When the scroll view is empty:
            if(m_areStepsEmpty.Count == 0)
                Add();
            
            // Default select started
            CurrentId = 0;
        }

        public void Fill(int p_index)
        {
            m_areStepsEmpty[p_index] = false;
        }

        public void Clear(int p_index)
        {
            m_areStepsEmpty[p_index] = true;
        }
        
        public void Add()
        {
            // The new empty step goes right after the selection, and CurrentId is not changed.
            // While CurrentId is -1 on a non-empty list, this inserts at index 0.
            if (CurrentId < m_areStepsEmpty.Count-1)
            {
                m_areStepsEmpty.Insert(CurrentId+1, true);
            }
            else
            {
                m_areStepsEmpty.Add(true);
            }
        }
        
        public void Delete()
        {
            // The last remaining step is never removed. Deleting the final step moves the
            // selection back: Count 3 with CurrentId 2 leaves Count 2 and CurrentId 1.
            if (m_areStepsEmpty.Count > 1)
            {
                m_areStepsEmpty.RemoveAt(CurrentId);
                if(CurrentId >= m_areStepsEmpty.Count)
                    CurrentId--;
            }
        }

        public bool TryMoveNext()
        {
            if (CurrentId == m_areStepsEmpty.Count-1)
                return false;
            CurrentId++;
            return true;
        }
        
        public bool TryMovePrev()
        {
            if (CurrentId == 0)
                return false;
            CurrentId--;
            return true;
        }

        public void RemoveEmptySteps()
        {
            for (int i=m_areStepsEmpty.Count-1; i>=0; i--)
            {
                if(m_areStepsEmpty[i])
                    m_areStepsEmpty.RemoveAt(i);
            }
        }

        public int GetStepForDepth(int p_depth)
        {
            // Returns the index of the p_depth-th filled step, counting from 0, or -1 if there is
            // none. For [filled, empty, filled], depth 1 returns index 2.
            if (p_depth < m_areStepsEmpty.Count && p_depth >= 0)
            {
                
                int depth = -1;
                for (int i = 0; i < m_areStepsEmpty.Count; i++)
                {
                    if (!m_areStepsEmpty[i])
                        depth++;
                    if (p_depth == depth)
                        return i;
                }
            }
            return -1;
            
        }
        
        public int GetDepthForStep(int p_stepIndex)
        {
            return CountPrevFullStep(p_stepIndex);
        }

        public bool IsStepEmpty(int p_stepIndex)
        {
            return m_areStepsEmpty[p_stepIndex];
        }

        public string GetDefaultStepName(int p_stepIndex)
        {
            // Labels are 1-based, so index 0 gives "Step 1".
            return $"Step {p_stepIndex + 1}";
        }
        
        private int CountPrevFullStep(int p_stepIndex)
        {
            int count = 0;
            // Counts filled steps strictly before p_stepIndex. For [filled, empty, filled] and
            // index 2 this gives 1, and any index of 0 or less gives 0.
            for (int i=0; i<p_stepIndex; i++)
            {
                if(!m_areStepsEmpty[i])
                    count++;
            }
            return count;
        }
    }
}
