/*
 * Marks a UI object as a tutorial target identified by its descriptor. Every instance registers in
 * the static allInstances list from Awake until OnDestroy, and GetElement searches that list.
 * While enabled, each element listens to TutorialManager's static highlight-added and
 * highlight-removed events. It reacts only when the event's first descriptor equals its own,
 * asking GUIManager to add or remove a highlight on its GameObject, optionally linked to a second
 * element. Start asks the manager whether the element should be highlighted at once, and OnClick
 * reports the descriptor back to the manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class TutorialElement : MonoBehaviour
{
	/// <summary>
	/// Shared registry of every element that has run Awake; entries are removed only in OnDestroy,
	/// so disabled elements remain in the list.
	/// </summary>
	public static List<TutorialElement> allInstances = new List<TutorialElement>();
	public TutorialElementDescriptor descriptor;

	private bool higlightAdded;
	/// <summary>
	/// True while the two event handlers are subscribed; it stops OnEnable from subscribing twice
	/// and lets OnDestroy and OnDisable unsubscribe only when needed.
	/// </summary>
	private bool registered;
	private GameObject cachedGameObject;

	public TutorialElement()
	{

	}

	public static void UpdateTutorialElements()
	{
		for( int i = 0, count = allInstances.Count; i < count; ++i )
		{
			TutorialElement element = allInstances[i];
			if( !element )
			{
				continue;
			}

			if( !element.isActiveAndEnabled )
			{
				continue;
			}

			if( element.descriptor == null )
				continue;
		}
	}

	/// <summary>
	/// Returns the first element in registration order whose descriptor equals desc, skipping
	/// destroyed and inactive ones; returns null when none matches or the list is empty.
	/// </summary>
	public static TutorialElement GetElement( TutorialElementDescriptor desc )
	{
		for( int i = 0, count = allInstances.Count; i < count; ++i )
		{
			TutorialElement element = allInstances[i];
			if( !element )
			{
				continue;
			}

			if( !element.isActiveAndEnabled )
			{
				continue;
			}

			if( element.descriptor == desc )
			{
				return element;
			}
		}

		return null;
	}

	void OnClick()
	{
		if( !this.isActiveAndEnabled )
		{
			return;
		}

		if( TutorialManager.Instance != null )
		{
			TutorialManager.Instance.TutorialElementClicked( descriptor );
		}
	}

	void ElementHighlightAdded( Tuple<TutorialElementDescriptor, TutorialElementDescriptor> element, bool blue )
	{
		if( !this.isActiveAndEnabled )
		{
			return;
		}

		if( GUIManager.instance == null )
		{
			return;
		}

		TutorialElementDescriptor first = element.First;
		if( first != descriptor )
		{
			return;
		}

		descriptor.DestroyOnDisable = first.DestroyOnDisable;
		descriptor.clickAmount = first.clickAmount;
		descriptor.requiredAmount = first.requiredAmount;
		descriptor.hlType = first.hlType;

		// A positive requiredAmount takes priority; otherwise clickAmount is used, e.g.
		// requiredAmount 0 and clickAmount 3 give 3, while requiredAmount 2 gives 2.
		int numToClick = descriptor.requiredAmount <= 0 ? descriptor.clickAmount : descriptor.requiredAmount;

		// When the event carries a second descriptor that maps to a live, active element, the
		// highlight is linked to that object and uses its extraSpriteName; otherwise a
		// single-object highlight is added.
		TutorialElement secondElement = element.Second == null ? null : TutorialElement.GetElement( element.Second );
		if( secondElement )
		{
			string spriteName = string.Empty;
			if( secondElement.descriptor != null )
			{
				spriteName = secondElement.descriptor.extraSpriteName;
			}

			GUIManager.instance.AddTutorialHighlight( gameObject, secondElement.gameObject, descriptor.DestroyOnDisable, descriptor.hlType, numToClick, spriteName );
		}
		else
		{
			GUIManager.instance.AddTutorialHighlight( gameObject, descriptor.DestroyOnDisable, descriptor.hlType, numToClick );
		}
	}

	void ElementHighlightRemoved( Tuple<TutorialElementDescriptor, TutorialElementDescriptor> element )
	{
		if( !this.isActiveAndEnabled )
		{
			return;
		}

		if( GUIManager.instance == null )
		{
			return;
		}

		TutorialElementDescriptor elementDescriptor = element.First;
		if( elementDescriptor == descriptor )
		{
			descriptor.DestroyOnDisable = false;
			higlightAdded = false;
			// Highlights are removed by this GameObject's instance ID, the same key OnDestroy
			// uses.
			GUIManager.instance.RemoveTutorialHighlight( gameObject.GetInstanceID() );
		}
	}

	void Awake()
	{
		allInstances.Add( this );

		cachedGameObject = gameObject;
	}

	void Start()
	{
		descriptor.objectRef = gameObject;

		if( TutorialManager.Instance != null )
		{
			// The descriptor is passed by ref, so the manager can replace it; a null result means
			// no highlight is wanted at startup.
			Tuple<TutorialElementDescriptor, TutorialElementDescriptor> element = TutorialManager.Instance.ShouldHighlight( ref descriptor );
			if( element != null )
			{
				int numToClick = 0;

				TutorialElement secondElement = element.Second == null ? null : TutorialElement.GetElement( element.Second );
				GameObject secondObj = secondElement == null ? null : secondElement.gameObject;
				GUIManager.instance.AddTutorialHighlight( gameObject, secondObj, descriptor.DestroyOnDisable, descriptor.hlType, numToClick, string.Empty );
			}
		}
	}

	void OnDestroy()
	{
		if( GUIManager.instance )
		{
			GUIManager.instance.RemoveTutorialHighlight( gameObject.GetInstanceID() );
		}

		allInstances.Remove( this );

		if( registered )
		{
			TutorialManager.onElementHighlightAdded -= ElementHighlightAdded;
			TutorialManager.onElementHighlightRemoved -= ElementHighlightRemoved;
			registered = false;
		}
	}

	void OnEnable()
	{
		if( !registered )
		{
			TutorialManager.onElementHighlightAdded += ElementHighlightAdded;
			TutorialManager.onElementHighlightRemoved += ElementHighlightRemoved;
			registered = true;
		}
	}

	void OnDisable()
	{
		if( registered )
		{
			TutorialManager.onElementHighlightAdded -= ElementHighlightAdded;
			TutorialManager.onElementHighlightRemoved -= ElementHighlightRemoved;
			registered = false;
		}
	}
}
