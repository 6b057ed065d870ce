/*
 * Searches bound technology items for words typed into a text field and highlights matching items
 * through their blinking frames. BindTechnology indexes each item by splitting its upper-cased
 * title and each unlock's title, category and sub-category into distinct words. Every text event
 * calls DisplayMatches, which clears the previous highlights, splits the query the same way and
 * highlights each visible item whose keywords contain every query word as a substring; empty text
 * or the prompt string count as no query. The count field, tooltip and found or not-found groups
 * then reflect how many items are highlighted.
 */
#region Usings
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;
using UnityEngine.UI;
#endregion

/// <summary>
/// Displays the technology lookup engine
/// </summary>
public class TechnologyLookupPanel : GuiPanel
{
	// === Constants
	public const string DefaultString = "%FindKeywordTitle";
	/// <summary>
	/// Splits both the indexed text and the query; because digits are separators, keywords and
	/// search terms never contain digits.
	/// </summary>
	public const string Separators = " ,.;:-0123456789";

	// === Class Fields ===

	public AgeControlTextField LookupTextField;
	public AgeControlButton ClearButton;
	public AgeTransform MatchesGroup;
	public AgeTooltip MatchTooltip;
	public GuiValueField MatchesCountField;

	public AgeTransform MatchFoundGroup;

	public AgeTransform MatchNotFoundGroup;

	// === Instance Fields ===

	private char[] separators;
	/// <summary>
	/// Last count written to MatchesCountField; the field's target is set only when a new count
	/// differs, and the value returns to 0 whenever the query is cleared.
	/// </summary>
	private int previousMatchesNumber;
	/// <summary>
	/// Maps each distinct query word to the items that have at least one keyword containing it;
	/// rebuilt on every search.
	/// </summary>
	private Dictionary<string, List<TechnologyItem2>> matchDictionary = new Dictionary<string, List<TechnologyItem2>>();
	/// <summary>
	/// Keyword list per item, filled by BindTechnology and emptied by UnbindTechnologies.
	/// </summary>
	private Dictionary<TechnologyItem2, List<string>> keywordsByTechnology = new Dictionary<TechnologyItem2, List<string>>();
	/// <summary>
	/// Items whose blinking frame is on; ClearHighlights turns the frames off and empties the list.
	/// </summary>
	private List<TechnologyItem2> highlightedItems = new List<TechnologyItem2>();

	// === Methods ===

	public override void Load()
	{
		base.Load();
		this.separators = TechnologyLookupPanel.Separators.ToCharArray();
	}

	/// <summary>
	/// Keywords are upper-cased to match the upper-cased query; an unlock title is localized only
	/// when it is a localization key, while categories always go through GetLocalizedTitle. Calling
	/// this again for the same item replaces its keyword list.
	/// </summary>
	public void BindTechnology(TechnologyItem2 technology)
	{
		List<string> keywords = new List<string>();
		string title = technology.GuiTechnology.Title.ToUpper();
		AddWords(keywords, title.Split(this.separators));

		if (technology.GuiTechnology.TechnologyUnlocks != null && technology.GuiTechnology.TechnologyUnlocks.Count > 0)
		{
			foreach (GuiUnlock guiUnlock in technology.GuiTechnology.TechnologyUnlocks)
			{
				GuiUnlock unlock = guiUnlock;
				string unlockTitle = Gui.IsLocalizationKey(unlock.Title) ? Gui.Localize(unlock.Title).ToUpper() : unlock.Title.ToUpper();
				AddWords(keywords, unlockTitle.Split(this.separators));

				if (!string.IsNullOrEmpty(unlock.Category))
				{
					string unlockCategory = Gui.GetLocalizedTitle(unlock.Category).ToUpper();
					AddWords(keywords, unlockCategory.Split(this.separators));
				}

				if (!string.IsNullOrEmpty(unlock.SubCategory))
				{
					string unlockSubCategory = Gui.GetLocalizedTitle(unlock.SubCategory).ToUpper();
					AddWords(keywords, unlockSubCategory.Split(this.separators));
				}
			}
		}

		this.keywordsByTechnology[technology] = new List<string>();
		this.keywordsByTechnology[technology].AddRange(keywords);
	}

	public void UnbindTechnologies()
	{
		this.matchDictionary.Clear();
		this.keywordsByTechnology.Clear();
	}

	#region GuiPanel

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// The prompt counts as no query, so showing the panel starts with the matches UI hidden.
		this.LookupTextField.ReplaceInputText(Gui.Localize(TechnologyLookupPanel.DefaultString));
		this.DisplayMatches();
	}

	protected override void OnEndHide()
	{
		this.ClearHighlights();
		base.OnEndHide();
	}

	#endregion

	/// <summary>
	/// Appends only words not yet in the list, keeping first-seen order.
	/// </summary>
	private void AddWords(List<string> keywords, string[] newWords)
	{
		foreach (string newWord in newWords)
		{
			if (!keywords.Contains(newWord))
			{
				keywords.Add(newWord);
			}
		}
	}

	//=== Event Handlers

	/// <summary>
	/// Callback triggered when the LookupTextField gains focus.
	/// </summary>
	private void OnLookupTextFieldGainFocusCb(GameObject obj = null)
	{
		// Clear out the text field.
		this.LookupTextField.ReplaceInputText(string.Empty);
		this.DisplayMatches();
	}

	/// <summary>
	/// Callback triggered when the LookupTextField loses focus.
	/// </summary>
	private void OnLookupTextFieldLoseFocusCb(GameObject obj = null)
	{
		// Fill it with the default string in case it's empty.
		if (this.LookupTextField.Label.Text == string.Empty)
		{
			this.LookupTextField.ReplaceInputText(Gui.Localize(TechnologyLookupPanel.DefaultString));
		}
		this.DisplayMatches();
	}

	/// <summary>
	/// Callback triggered when the LookupTextField changes
	/// </summary>
	private void OnLookupTextFieldChangeCb(GameObject obj = null)
	{
		if (string.IsNullOrEmpty(this.LookupTextField.Label.Text))
		{
			this.previousMatchesNumber = 0;
		}
		this.DisplayMatches();
	}

	/// <summary>
	/// Callback triggered by key events in the LookupTextField.
	/// </summary>
	private void OnLookupTextFieldKeyDownCb(GameObject obj = null)
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			LookupTextField.ReplaceInputText(Gui.Localize(TechnologyLookupPanel.DefaultString));
			this.DisplayMatches();
		}
	}

	/// <summary>
	/// Clear button
	/// </summary>
	private void OnClearCb(GameObject obj)
	{
		LookupTextField.ReplaceInputText(string.Empty);
		this.DisplayMatches();
		this.previousMatchesNumber = 0;
	}

	private void DisplayMatches()
	{
		this.ClearHighlights();

		string userText = this.LookupTextField.Label.Text;
		// Empty text and the localized prompt both mean no search: the matches UI is hidden and
		// the count is reset.
		if (string.IsNullOrEmpty(userText) || userText == Gui.Localize(TechnologyLookupPanel.DefaultString))
		{
			// Hide the matches Ui
			this.MatchesGroup.Visible = false;

			this.MatchesCountField.Reset();
			this.previousMatchesNumber = 0;
		}
		else
		{
			// Show the matches Ui
			this.MatchesGroup.Visible = true;

			int newMatchesNumber = 0;

			// Example: "ARMOR 2" splits into "ARMOR", "" and ""; the empty term is contained in
			// every keyword, so only ARMOR narrows the result.
			string[] userKeywords = userText.ToUpper().Split(this.separators);

			this.matchDictionary.Clear();

			for (int idx = 0; idx < userKeywords.Length; idx++)
			{
				// A repeated query word is looked up once, so in the example above the dictionary
				// ends with the two keys "ARMOR" and "".
				if (this.matchDictionary.ContainsKey(userKeywords[idx]))
				{
					continue;
				}

				this.matchDictionary.Add(userKeywords[idx], new List<TechnologyItem2>());
				foreach (KeyValuePair<TechnologyItem2, List<string>> entry in keywordsByTechnology)
				{
					foreach (string word in entry.Value)
					{
						// Matching is by substring, so FIRE matches the keyword FIREARMS; one
						// containing keyword is enough for an item, which ends the inner loop.
						if (word.Contains(userKeywords[idx]))
						{
							this.matchDictionary[userKeywords[idx]].Add(entry.Key);
							break;
						}
					}
				}
			}

			// Highlight the the TechnologyItem that fulfills all criterions
			foreach (KeyValuePair<TechnologyItem2, List<string>> entry in keywordsByTechnology)
			{
				// An item is highlighted only if it is in the list of every query word and is
				// VisibleByDefinition; for "ARMOR SHIP" it needs keywords containing ARMOR and
				// SHIP, which can both be in the same keyword.
				bool allKeywordFulfilled = true;
				foreach (KeyValuePair<string, List<TechnologyItem2>> idxList in matchDictionary)
				{
					if (!idxList.Value.Contains(entry.Key))
					{
						allKeywordFulfilled = false;
						break;
					}
				}

				if (allKeywordFulfilled && !this.highlightedItems.Contains(entry.Key) && entry.Key.VisibleByDefinition)
				{
					entry.Key.BlinkingFrame.Visible = true;
					this.highlightedItems.Add(entry.Key);
					newMatchesNumber++;
				}
			}

			// Refresh the matches count only when a keyword changes.
			if (this.previousMatchesNumber != newMatchesNumber)
			{
				this.MatchesCountField.TargetValue = newMatchesNumber;
				this.previousMatchesNumber = newMatchesNumber;
			}

			this.MatchFoundGroup.Visible = newMatchesNumber > 0;
			this.MatchNotFoundGroup.Visible = newMatchesNumber == 0;

			if (newMatchesNumber == 0)
			{
				this.MatchTooltip.Content = Gui.Localize("%FindNoMatchesDescription");
			}
			else
			{
				// The plural text is used for counts above one, and both texts receive the count
				// as their argument.
				this.MatchTooltip.Content = Gui.Localize(newMatchesNumber > 1 ? "%FindMatchesPluralDescription" : "%FindMatchesSingleDescription", newMatchesNumber);
			}

			//refresh the DragItem feature
			AgeManager.Instance.OverrolledTransform = null;
		}
	}

	/// <summary>
	/// Called at the start of each search and when the panel finishes hiding, so stale highlights
	/// never carry over.
	/// </summary>
	private void ClearHighlights()
	{
		foreach (TechnologyItem2 item in this.highlightedItems)
		{
			item.BlinkingFrame.Visible = false;
		}
		this.highlightedItems.Clear();
	}
}
