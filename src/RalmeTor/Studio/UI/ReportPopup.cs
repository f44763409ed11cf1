/*
 * Shows the report items held by a ReportManager through a window of five fixed slots, starting at
 * list index reportInitItem. Awake caches each slot's widgets by child name. OnEnable subscribes
 * to item-change and screenshot events and redraws, and OnDisable removes those handlers.
 * RefreshReportItems fills each slot from the list and loads screenshot files into textures that
 * this class owns and destroys when they are replaced. Button handlers take a slot number, add the
 * window offset to get the list index, and pass edits, swaps, removals, browsing and export on to
 * the manager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Windows.Forms;
using System.IO;

namespace RalmeTor.Studio.UI
{
	public class ReportPopup : Popup
	{
		enum State
		{
			IDLE,
			RECORD
		}
		/// <summary>
		/// This is the number of slots on screen; Awake looks for children named ReportItem1
		/// through ReportItem5.
		/// </summary>
		int numReportItems = 5;
		ReportManager reportManager;
		/// <summary>
		/// The list index shown in slot 0; the scroll handlers move it by one at a time.
		/// </summary>
		int reportInitItem;
		List<GameObject> reportItems = new List<GameObject> ();
		List<Text> reportTitles = new List<Text>();
		List<RawImage> reportImages = new List<RawImage>();
		List<GameObject> reportNotes = new List<GameObject> ();
		List<Scrollbar> reportNoteScrolls = new List<Scrollbar> ();
		List<Text> reportNoteTexts = new List<Text>();
		List<InputField> reportNoteFields = new List<InputField>();
		List<Text> reportTimes = new List<Text>();
		/// <summary>
		/// Each slot holds at most one texture. It is created from the screenshot bytes and
		/// destroyed by ReleaseReportTexture before being replaced.
		/// </summary>
		List<Texture2D> reportTextures = new List<Texture2D>();
		InputField reportFile;
		Text warningMessage;

		void Awake ()
		{
			reportManager = FindObjectOfType<ReportManager>();
			for (int i = 0; i < numReportItems; i++)
			{
				reportItems.Add (transform.Find ("ReportItem" + (i + 1)).gameObject);
				reportTitles.Add (reportItems[i].transform.Find ("Title").GetComponent<Text>());
				reportImages.Add (reportItems[i].transform.Find ("Image").GetComponent<RawImage>());
				reportNotes.Add (reportItems[i].transform.Find ("Note").gameObject);
				reportNoteScrolls.Add (reportNotes[i].transform.Find ("Scrollbar Vertical").GetComponent<Scrollbar>());
				reportNoteTexts.Add (reportNotes[i].transform.Find ("Viewport/Content/Text").GetComponent<Text>());
				reportNoteFields.Add (reportNotes[i].GetComponentInChildren<InputField>());
				reportTimes.Add (reportItems[i].transform.Find ("Time").GetComponent<Text>());
				// Each slot starts empty, so ReleaseReportTexture has nothing to destroy on the
				// first fill.
				reportTextures.Add (null);
			}
			reportFile = transform.Find ("File").GetComponent<InputField>();
			warningMessage = transform.Find ("WarningMessage").GetComponent<Text>();
		}

		void OnEnable ()
		{
			reportManager.ReportItemsChanged += RefreshReportItems;
			reportManager.ScreenshotTaken += RefreshReportItems;
			
			RefreshFileName();
			RefreshReportItems ();
		}

		void OnDisable ()
		{
			reportManager.ReportItemsChanged -= RefreshReportItems;
			reportManager.ScreenshotTaken -= RefreshReportItems;
		}
		
		void RefreshReportItems ()
		{
			RefreshReportItems (reportManager.items);
		}
		
		void RefreshReportItems (List<ReportManager.ReportItem> items)
		{
			for (int i = 0; i < numReportItems; i++)
			{
				// Slots past the end of the list are hidden. With 7 items and reportInitItem 4,
				// slots 0 to 2 show items 4 to 6, and slots 3 and 4 are hidden.
				if (reportInitItem + i < items.Count)
				{
					reportItems[i].SetActive (true);

					// Titles are numbered from 1 by list position, so with reportInitItem 4 the
					// slot-0 title reads "REPORT ITEM 5".
					reportTitles[i].text = "REPORT ITEM " + (reportInitItem + i + 1);

					if (File.Exists (items[reportInitItem + i].screenshotPath))
					{
						// The file is read again on every refresh, and the slot's old texture is
						// released before a new one is made.
						var imageBytes = File.ReadAllBytes(items[reportInitItem + i].screenshotPath);
						ReleaseReportTexture (i);
						// LoadImage replaces this texture's size with that of the decoded image.
						Texture2D texture = new Texture2D (2, 2);
						reportTextures[i] = texture;
						texture.LoadImage (imageBytes);
						if (texture)
						{
							reportImages[i].gameObject.SetActive (true);
							reportImages[i].texture = texture;
						}
					}
					else
					{
						// With no screenshot file, the image is cleared and the texture destroyed,
						// but the image object keeps its active state.
						reportImages[i].texture = null;
						ReleaseReportTexture (i);
					}

					reportNoteTexts[i].text = items[reportInitItem + i].note;
					reportNoteFields[i].text = items[reportInitItem + i].note;

					// A time of exactly 0 leaves the time label empty.
					if (items[reportInitItem + i].time != 0)
					{
						reportTimes[i].text = "Time " + TimeString (items[reportInitItem + i].time);
					}
					else
					{
						reportTimes[i].text = "";
					}
				}
				else
				{
					reportItems[i].SetActive (false);
				}
			}
		}

		void ReleaseReportTexture (int i)
		{
			if (reportTextures[i] != null)
			{
				Destroy (reportTextures[i]);
				reportTextures[i] = null;
			}
		}

		void RefreshFileName ()
		{
			SetFileName (Path.GetFileNameWithoutExtension (reportManager.reportPath));
		}
		
		public void SetFileName (string name)
		{
			reportFile.text = name;
		}
		
		void SetWarningMessage (string message)
		{
			warningMessage.text = message;
			StartCoroutine (SetWarningMessageInDt (2.0f, ""));
		}

		IEnumerator SetWarningMessageInDt (float dt, string message)
		{
			yield return new WaitForSeconds (dt);
			warningMessage.text = message;
		}

		/// <summary>
		/// Times are unpadded minutes, seconds and hundredths, so 65.25 gives "1:5:25".
		/// </summary>
		string TimeString (float t)
		{
			int hundredths = ((int)(t * 100)) % 100;
			int seconds = ((int)t) % 60;
			int minutes = ((int)t) / 60;

			return minutes + ":" + seconds + ":" + hundredths;
		}

		public void OnRemoveReportItem (int itemId)
		{
			// The list index is the slot number plus the window offset; for slot 2 with
			// reportInitItem 3, item 5 is removed.
			reportManager.RemoveReportItem (reportInitItem + itemId);
		}

		public void OnSwitchLeftReportItem (int itemId)
		{
			// Swaps the item in this slot with the one just before it in the list.
			reportManager.SwapReportItems (reportInitItem + itemId, reportInitItem + itemId - 1);
		}

		public void OnSwitchRightReportItem (int itemId)
		{
			reportManager.SwapReportItems (reportInitItem + itemId, reportInitItem + itemId + 1);
		}

		public void OnScrollLeftReportItems ()
		{
			// Scrolling stops at 0, so slot 0 never points at a negative index.
			if (reportInitItem > 0)
			{
				reportInitItem--;
				RefreshReportItems ();
			}
		}

		public void OnScrollRightReportItems ()
		{
			// Scrolls right only while the window ends before the end of the list, so the last
			// slot stays filled; with 7 items, reportInitItem can reach at most 2.
			if (reportInitItem + numReportItems < reportManager.items.Count)
			{
				reportInitItem++;
				RefreshReportItems ();
			}
		}

		public void OnSetReportItemNote (int itemId)
		{
			// The shown text is updated at once, the note is sent to the manager, and the note's
			// scrollbar is reset to 0.
			reportNoteTexts[itemId].text = reportNoteFields[itemId].text;
			reportManager.SetReportItemNote (reportInitItem + itemId, reportNoteFields[itemId].text);
			reportNoteScrolls[itemId].value = 0.0f;
		}
		
		public void OnReportFileBrowse ()
		{
			reportManager.BrowseReportFile ();
			RefreshFileName ();
		}

		public void OnReportExport ()
		{
			// With an empty path, nothing is exported and a two-second warning is shown instead.
			if (reportManager.reportPath.Length == 0)
			{
				SetWarningMessage ("Please specify a valid report file.");
			}
			else
			{
				reportManager.ExportReport ();
			}
		}

	}
}
