/*
 * Base for a step-by-step tutorial: subclasses override Run, IsCompleted and ForceEndTutorial and
 * read CurrentTutorialStep to pick what to show. Steps move through AdvanceStep or JumpToStep,
 * which clamp at 0 and clear TutorialManager highlights and clicked elements, so the new step
 * starts with no leftover clicks. ShowSpeechBubble is polled once per call and advances the step
 * when the guide dismiss button has been clicked.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

public class BaseTutorial : ITutorial
{
	public enum TextBox : byte
	{
		TOP,
		MIDDLE
	}

	public enum SpeechResult : byte
	{
		IDLE,
		SHOW_BUBBLE,
		ADVANCE
	}

	/// <summary>
	/// Starts at -1 so it differs from step 0 before anything has been shown.
	/// </summary>
	private int _currentDisplayedStep = -1;
	private int _currentTutorialStep;

	protected TutorialElementDescriptor toCheckAdvancement;
	protected TutorialElementDescriptor toHighlight;
	protected TutorialElementDescriptor fromHighlight;

	public BaseTutorial()
	{
		_currentTutorialStep = 0;
		_currentDisplayedStep = -1;

		toCheckAdvancement = new TutorialElementDescriptor();
		toHighlight = new TutorialElementDescriptor();
		fromHighlight = new TutorialElementDescriptor();
	}

	public int CurrentDisplayedStep
	{
		get
		{
			return _currentDisplayedStep;
		}
		set
		{
			_currentDisplayedStep = value;
		}
	}

	public virtual int CurrentTutorialStep
	{
		get
		{
			return _currentTutorialStep;
		}
		set
		{
			_currentTutorialStep = value;
		}
	}

	public virtual void Run()
	{
	}

	public virtual bool IsCompleted()
	{
		return false;
	}

	public virtual void ForceEndTutorial()
	{
	}

	protected virtual SpeechResult ShowSpeechBubble(string text, TextBox textbox)
	{
		if (CurrentDisplayedStep < CurrentTutorialStep)
		{
		}

		// Cleared on every call so fields from an earlier check don't carry into the click test.
		toCheckAdvancement.Clear();
		toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;

		if (TutorialManager.Instance.IsElementClicked(ref toCheckAdvancement))
		{
			AdvanceStep();
			return SpeechResult.ADVANCE;
		}

		return SpeechResult.IDLE;
	}

	/// <summary>
	/// Increments the step without clearing highlights or clicked elements, unlike AdvanceStep.
	/// </summary>
	public virtual void AdvanceTutorial()
	{
		CurrentTutorialStep++;
	}

	protected void AdvanceStep(int amount = 1)
	{
		JumpToStep(_currentTutorialStep + amount);
	}

	/// <summary>
	/// Does nothing if no TutorialManager exists. Example: at step 2, AdvanceStep(-5) asks for -3
	/// and lands on 0.
	/// </summary>
	protected void JumpToStep(int step)
	{
		if (TutorialManager.Instance != null)
		{
			CurrentTutorialStep = Mathf.Max(0, step);
			TutorialManager.Instance.ClearHighlights();
			TutorialManager.Instance.ClearClickedElements();
		}
	}
}
