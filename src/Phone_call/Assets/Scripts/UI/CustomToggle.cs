/*
 * A toggle button that flips isOn on each click and swaps its label and colour. While the pointer
 * is over it, each state uses its own hover colour.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class CustomToggle : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{

	public bool isOn = false;

	[Space]
	public TextMeshProUGUI targetText;
	public string onText, offText;

	[Space]
	public Image targetGraphic;
	public Color onColor, hoverOnColor, offColor, hoverOffColor;

	// Start is called before the first frame update
	void Start()
	{
		targetText.text = isOn ? onText : offText;
		targetGraphic.color = targetGraphic.color = isOn ? onColor : offColor;
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		targetGraphic.color = isOn ? hoverOnColor : hoverOffColor;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		targetGraphic.color = isOn ? onColor : offColor;
	}

	/// <summary>
	/// After a click the non-hover colour is set even though the pointer is still over the toggle,
	/// until the next enter event.
	/// </summary>
	void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
	{
		isOn = !isOn;
		targetText.text = isOn ? onText : offText;
		targetGraphic.color = isOn ? onColor : offColor;
	}
}
