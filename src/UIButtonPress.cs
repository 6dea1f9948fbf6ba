/*
 * Invokes a UnityEvent every frame while a flag is set, with the flag driven by pointer events and
 * each change logged.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class UIButtonPress : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
	[HideInInspector]
	public bool Pressed = false;

	public UnityEvent onPressed;

	public void OnPointerDown(PointerEventData eventData)
	{
		Pressed = true;
		Debug.Log("OnPointerDown");
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		Pressed = true;
		Debug.Log("OnPointerEnter");
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		Pressed = false;
		Debug.Log("OnPointerExit");
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		Pressed = false;
		Debug.Log("OnPointerUp");
	}

	/// <summary>
	/// Pressed turns true on pointer down or enter and false on exit or up, so hovering alone keeps
	/// invoking the event each frame.
	/// </summary>
	public void Update()
	{
		if (Pressed)
		{
			onPressed.Invoke();
		}
	}
}
