using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RalmeTor.Assembly
{
    [AddComponentMenu("XDE/Assembly/Guide/Task List Generator")]
public class XdeAsbTaskListGenerator : MonoBehaviour
{
		#region Public Fields

		public RectTransform frame;

		public Color PrimaryColor
		{
			get { return primaryColor; }
			set {
				primaryColor = value;
				UpdateColors();
			}
		}

		public Color SecondaryColor
		{
			get { return secondaryColor; }
			set {
				secondaryColor = value;
				UpdateColors();
			}
		}

		#endregion

		#region Class Fields

		private Color primaryColor = new Color(0.38f, 0.38f, 0.38f);
		private Color secondaryColor = new Color(0.97f, 0.81f, 0.32f);

		private const float subStepReduction = 1;
		private const int indexOffset = 2;
		private int stepCount = 1;

		#endregion

		#region Unity Functions

		// Start is called before the first frame update
		void Start()
        {
			frame = transform.GetChild(0).GetComponent<RectTransform>();
		}

        // Update is called once per frame
        void Update()
        {
			// frame is looked up again every frame until it exists, so layout starts once the
			// first child is present. Reshape then runs each frame, so size changes to the frame
			// propagate without explicit calls.
			if (frame != null) {
				Reshape();
			}
			else {
				Start();
			}
        }

		#endregion

		#region Public Functions

		public void Reshape()
		{
			// Resize header.
			RectTransform header = frame.GetChild(0).GetComponent<RectTransform>();
			header.sizeDelta = new Vector2(
				frame.sizeDelta.x, header.sizeDelta.y);
			RectTransform textBackground = frame
				.GetChild(0).GetChild(1).GetComponent<RectTransform>();
			RectTransform checkbox = frame
				.GetChild(0).GetChild(0).GetComponent<RectTransform>();

			checkbox.sizeDelta = new Vector2(header.sizeDelta.y, header.sizeDelta.y);
			float spacingHorizHeader = frame.GetChild(0)
				.GetComponent<HorizontalLayoutGroup>()
				.spacing;
			textBackground.sizeDelta = new Vector2(
				frame.sizeDelta.x - header.sizeDelta.y - spacingHorizHeader,
				header.sizeDelta.y);

			// Resize chrono.
			checkbox = frame.GetChild(1).GetChild(0).GetComponent<RectTransform>();
			RectTransform chronoShadow = frame
				.GetChild(1).GetChild(1).GetComponent<RectTransform>();

			checkbox.sizeDelta = new Vector2(header.sizeDelta.y, header.sizeDelta.y);
			chronoShadow.sizeDelta = new Vector2(
				frame.sizeDelta.x - header.sizeDelta.y - spacingHorizHeader,
				header.sizeDelta.y);

			// Resize footer.
			RectTransform footer = frame
				.GetChild(frame.childCount - 1).GetComponent<RectTransform>();
			// The footer takes whatever height is left: every other child is assumed to have the
			// header's height plus the vertical spacing. With a frame of 300, 5 children, a header
			// of 40 and spacing of 5, the footer gets 300 - 4 * 45 = 120.
			float footerHeight = frame.sizeDelta.y -
				(frame.childCount - 1) * (header.sizeDelta.y + frame
				.GetComponent<VerticalLayoutGroup>()
				.spacing);
			footer.sizeDelta = new Vector2(frame.sizeDelta.x, footerHeight);

			// Resize steps.
			for (int i = indexOffset; i < GetStepCount() + indexOffset; i++)
			{
				RectTransform rightAngleObject = GetRightAngle(i);

				// activeInHierarchy is false for every step hidden by DisplayStep or
				// DisplayChronoOnly. Such a step is therefore sized as a plain step while hidden.
				bool subStep = rightAngleObject.gameObject.activeInHierarchy;
				RectTransform step = frame.GetChild(i).GetComponent<RectTransform>();

				if (subStep)
				{
					// Sub-steps are subStepReduction units shorter than the header, and their font
					// is one size smaller (see below).
					step.sizeDelta = new Vector2(header.sizeDelta.x,
						header.sizeDelta.y - subStepReduction);
				}
				else
				{
					step.sizeDelta = new Vector2(header.sizeDelta.x, header.sizeDelta.y);
				}


				rightAngleObject.sizeDelta = new Vector2(
					step.sizeDelta.y * (3.0f / 5.0f), step.sizeDelta.y);

				GetSpacer(i).sizeDelta = new Vector2(
					step.sizeDelta.y * (2.0f / 5.0f), step.sizeDelta.y);
				GetArrowShadow(i).sizeDelta = new Vector2(
					step.sizeDelta.y, step.sizeDelta.y);
				GetCheckbox(i).sizeDelta = new Vector2(
					step.sizeDelta.y, step.sizeDelta.y);

				RectTransform textBackgroundStep = GetTextBackground(i).GetComponent<RectTransform>();

				float spacingHoriz = frame.GetChild(i)
					.GetComponent<HorizontalLayoutGroup>()
					.spacing;
				if (subStep)
				{
					// A sub-step row holds a spacer (0.4h), a right angle (0.6h), an arrow (h) and
					// a checkbox (h), which together make 3h. That leaves the frame width minus 3h
					// and four gaps. A plain step only has the arrow and the checkbox, hence 2h
					// and two gaps.
					textBackgroundStep.sizeDelta = new Vector2(
					frame.sizeDelta.x - 3 * step.sizeDelta.y - 4 * spacingHoriz,
					header.sizeDelta.y);
				}
				else
				{
					textBackgroundStep.sizeDelta = new Vector2(
					frame.sizeDelta.x - 2 * step.sizeDelta.y - 2 * spacingHoriz,
					header.sizeDelta.y);
				}

				if (subStep)
				{
					SetTextSize(i - indexOffset, GetTitleSize() - 1);
				}
				else
				{
					SetTextSize(i - indexOffset, GetTitleSize());
				}


			}

		}

		public void UpdateColors()
		{
			// Header.
			frame.GetChild(0).GetChild(1).GetComponent<Image>().color = secondaryColor;
			frame.GetChild(0).GetChild(1).GetChild(0).GetChild(0)
				.GetComponent<Text>().color = primaryColor;

			// Chrono.
			GetChronoBackground().GetComponent<Image>().color = secondaryColor;
			GetChronoText().GetComponent<Text>().color = primaryColor;

			// SubSteps & sSteps.
			for (int i = indexOffset; i < frame.childCount - 1; i++)
			{
				GetArrow(i).GetComponent<Image>().color = secondaryColor;
				GetRightAngle(i).GetComponent<Image>().color = primaryColor;
				GetCheckbox(i).GetComponent<Image>().color = primaryColor;
				GetCheckmark(i).GetComponent<Image>().color = secondaryColor;
				GetTextBackground(i).GetComponent<Image>().color = primaryColor;
				GetText(i).GetComponent<Text>().color = secondaryColor;
			}


		}

		public void DisplayChrono(bool enable)
		{
			GetChrono().gameObject.SetActive(enable);
		}

		public void DisplayChronoOnly(bool enable)
		{
			// Display header or not.
			frame.GetChild(0).gameObject.SetActive(!enable);
			// Display chrono or not.
			GetChrono().gameObject.SetActive(enable);

			// Display steps or not.
			for (int i = 0; i < GetStepCount(); i++)
			{
				frame.GetChild(i + indexOffset).gameObject.SetActive(!enable);
			}
		}
		
		public void SetChronoText(string text)
		{
			GetChronoText().GetComponent<Text>().text = text;
			GetChronoTextShadow().GetComponent<Text>().text = text;
		}

		public void SetTitle(string title)
		{
			Text titleText = frame
				.GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>();
			Text titleTextShadow = titleText
				.transform.GetChild(0).GetComponent<Text>();

			titleText.text = title;
			titleTextShadow.text = title;

			// Adjust start background size depending on text horizontal size.
			GUIStyle style = GetGUIStyle();
			Vector2 textSize = style.CalcSize(new GUIContent(title));

			// Title and step bakcgrounds are of the same size...
			SetTitleBackgroundWith(textSize.x + 15);
		}

		public string GetTitle()
		{
			return frame
				.GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text;
		}

		public float GetTitleBackgroundWidth()
		{
			return frame.GetChild(0).GetChild(1).GetComponent<RectTransform>().sizeDelta.x;
		}

		public void SetTitleBackgroundWith(float width)
		{
			float titleBackgroundWith = GetTitleBackgroundWidth();
			// The frame only grows here, never shrinks. It grows by the missing width so that the
			// title background, which follows the frame width, reaches the requested width.
			if (titleBackgroundWith < width)
			{
				width = 
					frame.sizeDelta.x + (width - titleBackgroundWith);
				frame.sizeDelta = new Vector2(width,
						frame.sizeDelta.y);
			}
		}
		
		public int GetTitleSize()
		{
			return frame.GetChild(0).GetChild(1).GetChild(0)
				.GetComponent<Text>().fontSize;
		}

		public void SetStepText(int index, string text)
		{
			// Only the upper bound is checked. A negative index reaches GetChild and refers to a
			// non-step child or throws.
			if(index < GetStepCount())
			{
				Text textSteppShadow = GetTextShadow(index + indexOffset)
					.GetComponent<Text>();
				Text textStepp = GetText(index + indexOffset).GetComponent<Text>();

				textSteppShadow.text = text;
				textStepp.text = text;

				// Adjust background size depending on heading text horizontal size.
				GUIStyle style = GetGUIStyle();
				Vector2 textSize = style.CalcSize(new GUIContent(text));
				float currentTextBackgroundWith = GetTextBackgroundWidth();
				// The frame is widened only when the text is wider than the current background.
				// The 15 units are padding added on top of the measured text width.
				if (textSize.x > currentTextBackgroundWith)
				{
					SetTextBackgroundWidth(textSize.x + 15);
				}
			}
		}

		/// <summary>
		/// Set the text size, where the index is the apparent number of the step.
		/// </summary>
		/// <param name="index">step id</param>
		/// <param name="size"></param>
		public void SetTextSize(int index, int size)
		{
			if (index < GetStepCount())
			{
				Text textSteppShadow = GetTextShadow(index + indexOffset)
					.GetComponent<Text>();
				Text textStepp = GetText(index + indexOffset).GetComponent<Text>();

				textSteppShadow.fontSize = size;
				textStepp.fontSize = size;
			}
		}

		/// <summary>
		/// Retrieve the text of the step, where the index is the apparent number of the step.
		/// </summary>
		/// <param name="index">Step id</param>
		/// <returns></returns>
		public string GetStepText(int index)
		{
			if (index < GetStepCount())
			{
				// Reads the shadow text. SetStepText always writes both texts, so they match.
				return GetTextShadow(index + indexOffset)
					.GetComponent<Text>().text;
			}

			return "";
		}

		/// <summary>
		/// Set the check mark on if true of off if false. The id of the step is the apparent id of the step. 
		/// </summary>
		/// <param name="index">Step id</param>
		/// <param name="check">Check if on</param>
		public void SetStepCheck(int index, bool check)
		{
			if (index < GetStepCount())
			{
				GetCheckmarkBackground(index + indexOffset).gameObject
					.SetActive(check);
			}
		}

		/// <summary>
		/// Get the current property of the step, where the index is the apparent number of the step.
		/// </summary>
		/// <param name="index">The apparent id of the step</param>
		/// <returns></returns>
		public bool GetStepCurrent(int index)
		{
			if (index < GetStepCount())
			{
				// Reads enabled, so a step inside a hidden row still reports whether it was
				// marked current.
				return GetArrowShadow(index + indexOffset).GetComponent<Image>()
					.enabled;
			}

			return false;
		}

		/// <summary>
		/// Set the current property of the step, where the index is the apparent number of the step.
		/// </summary>
		/// <param name="index">The apparent id of the step.</param>
		/// <param name="current">If this step is the current step.</param>
		public void SetStepCurrent(int index, bool current)
		{
			if (index < GetStepCount())
			{
				GetArrowShadow(index + indexOffset).GetComponent<Image>()
					.enabled = current;
				GetArrow(index + indexOffset).GetComponent<Image>()
					.enabled = current;
			}
		}

		/// <summary>
		/// Display the step.
		/// </summary>
		/// <param name="index">The apparent id of the step.</param>
		/// <param name="show">If show the step.</param>
		public void DisplayStep(int index, bool show)
		{
			if (index < GetStepCount())
			{
				frame.GetChild(index + indexOffset).gameObject.SetActive(show);
			}
		}

		/// <summary>
		/// Set the step as a substep or step.
		/// </summary>
		/// <param name="index">The apparent id of the step.</param>
		/// <param name="sub">Set as a substep.</param>
		public void SetSubStep(int index, bool sub)
		{
			if (index < GetStepCount())
			{
				GetRightAngle(index + indexOffset).gameObject.SetActive(sub);
				GetSpacer(index + indexOffset).gameObject.SetActive(sub);

				// Change the step name.
				Transform step = frame.GetChild(index + indexOffset);
				if (sub)
				{
					// The name uses the zero-based index, so the first step is "Step 0".
					step.name = "Sub-Step " + index;
				}
				else
				{
					step.name = "Step " + index;
				}
			}
		}

		/// <summary>
		/// Get if the step is a substep.
		/// </summary>
		/// <param name="index">The apparent id of the step.</param>
		/// <returns>Return true if is a substep, false otherwise.</returns>
		public bool GetSubStep(int index)
		{
			if (index < GetStepCount())
			{
				return GetRightAngle(index + indexOffset).gameObject
					.activeSelf;
			}

			return false;
		}

		/// <summary>
		/// Get if the step is checked.
		/// </summary>
		/// <param name="index">The apparent id of the step.</param>
		/// <returns>Return true if the step is checked.</returns>
		public bool GetStepCheck(int index)
		{
			if (index < GetStepCount())
			{
				return GetCheckmarkBackground(index + indexOffset).gameObject
					.activeSelf;
			}

			return false;
		}

		public GameObject AddStep()
		{
			stepCount = GetStepCount();

			GameObject rightClone;

			// When the only step is the hidden template, it is reused and shown instead of cloned,
			// so the first added step never duplicates an invisible one. Otherwise the step at
			// indexOffset is cloned, with its text, check and arrow state, which are then
			// overwritten below.
			if (GetStepCount() == 0)
			{
				rightClone = frame.GetChild(indexOffset).gameObject; 
				rightClone.SetActive(true);
				stepCount = 1;
			}
			else
			{
				rightClone = Instantiate
					(frame.GetChild(indexOffset).gameObject, frame);
				stepCount += 1;
			}

			// Put second to last.
			rightClone.transform.SetSiblingIndex(frame.childCount - indexOffset);
			
			// With header, chrono and footer counted, childCount - 4 equals the new step count
			// minus one, so the name is the zero-based step number, matching SetSubStep's naming.
			rightClone.name = "Step " + (frame.childCount - indexOffset - indexOffset);
			// Set the text the same as the name.
			SetStepText(GetStepCount() - 1, rightClone.name);
			// Step is originally not current
			SetStepCurrent(GetStepCount() - 1, false);
			SetStepCheck(GetStepCount() - 1, false);
			SetSubStep(GetStepCount() - 1, false);
			return rightClone;
		}

		public void RemoveStep(int id)
		{
			stepCount = GetStepCount();
			
			if(-1 < id && id < stepCount)
			{
				// If left only one, deactivate.
				if (stepCount == 1)
				{
					frame.GetChild(indexOffset).gameObject.SetActive(false);
					stepCount = 0;
				}
				// Else shift content up and remove last child.
				else
				{
					// Starting at the given step.
					for (int i = id + 1; i < stepCount; i++)
					{
						SetStepText(i - 1, GetStepText(i));
						SetStepCurrent(i - 1, GetStepCurrent(i));
						SetStepCheck(i - 1, GetStepCheck(i));
						SetSubStep(i - 1, GetSubStep(i));
					}
					// Destroy the last step.
					GameObject lastStep = frame.GetChild(stepCount - 1 + indexOffset).gameObject;
					lastStep.transform.SetParent(null, false);
					Destroy(lastStep);
					stepCount -= 1;
				}

			}
		}

		public void RemoveAll()
		{
			// Stops at i > 0 so the step at indexOffset survives and is hidden as the template.
			// Each step is detached before the deferred Destroy, so childCount drops at once.
			for (int i = GetStepCount() - 1; i > 0; i--)
			{
				GameObject step = frame.GetChild(i + indexOffset).gameObject;
				step.transform.SetParent(null, false);
				Destroy(step);
			}
			frame.GetChild(indexOffset).gameObject.SetActive(false);
			stepCount = 0;
		}

		public GUIStyle GetGUIStyle()
		{
			// Measurement mirrors the font of the first step's text, so the width from CalcSize
			// matches the rendered step and title text only while they share that font.
			GUIStyle style = new GUIStyle();
			Text text = GetText(indexOffset).GetComponent<Text>();
			style.font = text.font;
			style.fontSize = text.fontSize;
			style.fontStyle = text.fontStyle;
			return style;
		}

		public int GetStepCount()
		{
			// Minus one because there is the chrono.
			int stepCount = frame.childCount - indexOffset - 1;
			// Take in count an eventual hidden substep / step.
			if(stepCount == 1 && !frame.GetChild(indexOffset).gameObject.activeSelf)
			{
				stepCount = 0;
			}
			return stepCount;
		}

		public float GetTextBackgroundWidth()
		{
			return GetTextBackground(indexOffset).sizeDelta.x;
		}

		public void SetTextBackgroundWidth(float width)
		{
			// Title and step backgrounds are of the same size.
			float textBackgroundWith = GetTextBackgroundWidth();

			// Widens or narrows the frame by the difference, because every step's text background
			// width is derived from the frame width in Reshape.
			width = 
				frame.sizeDelta.x + (width - textBackgroundWith);
			frame.sizeDelta = new Vector2(width,
					frame.sizeDelta.y);
		}

		#endregion

		#region Private Manipulation Helper Functions

		private RectTransform GetChrono()
		{
			return frame.GetChild(1).GetComponent<RectTransform>();
		}

		private RectTransform GetChronoBackground()
		{
			return GetChrono().GetChild(1).GetComponent<RectTransform>();
		}

		private RectTransform GetChronoTextShadow()
		{
			return GetChronoBackground().GetChild(0).GetComponent<RectTransform>();
		}

		private RectTransform GetChronoText()
		{
			return GetChronoTextShadow().GetChild(0).GetComponent<RectTransform>();
		}

		private RectTransform GetTextBackground(int id)
		{
			return frame.GetChild(id).GetChild(4).GetComponent<RectTransform>();
		}

		private RectTransform GetTextShadow(int id)
		{
			return GetTextBackground(id).GetChild(0).GetComponent<RectTransform>();
		}

		private RectTransform GetText(int id)
		{
			return GetTextShadow(id).GetChild(0).GetComponent<RectTransform>();
		}

		private RectTransform GetCheckbox(int id)
		{
			return frame.GetChild(id).GetChild(3).GetComponent<RectTransform>();
		}

		private RectTransform GetCheckmark(int id)
		{
			return GetCheckbox(id).GetChild(0).GetChild(0)
				.GetComponent<RectTransform>();
		}

		private RectTransform GetCheckmarkBackground(int id)
		{
			return GetCheckbox(id).GetChild(0)
				.GetComponent<RectTransform>();
		}

		private RectTransform GetRightAngle(int id)
		{
			return frame.GetChild(id).GetChild(2).GetComponent<RectTransform>();
		}

		private RectTransform GetSpacer(int id)
		{
			return frame.GetChild(id).GetChild(0).GetComponent<RectTransform>();
		}

		private RectTransform GetArrowShadow(int id)
		{
			return frame.GetChild(id).GetChild(1).GetComponent<RectTransform>();
		}

		private RectTransform GetArrow(int id)
		{
			return GetArrowShadow(id).GetChild(0).GetComponent<RectTransform>();
		}

		#endregion
	}

}
