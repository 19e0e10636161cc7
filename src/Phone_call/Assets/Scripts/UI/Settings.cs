/*
 * Links a slider, whose value is treated as a 0 to 1 fraction, with an input field showing the
 * value in the range.x to range.y span, and raises OnChange when the slider moves.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SettingsSlider : MonoBehaviour
{
	public Vector2 range;

	public UnityEvent OnChange = new UnityEvent();

	[Header("References")]
	public Slider slider;
	public InputField inputField;

	void Invoke()
	{
		OnChange.Invoke();
	}

	public void SetValue(float value)
	{
		inputField.text = value.ToString();
		SetSliderValue(value);
	}

	public void UpdateSettings_Slider()
	{
		// Maps the slider fraction into the range, so with range 10 to 20 a slider value of 0.5
		// shows 15.
		inputField.text = Mathf.Lerp(range.x, range.y, slider.value).ToString();
		Debug.Log("Slider");
		Invoke();
	}

	public void UpdateSettings_InputField()
	{
		Debug.Log("Input");

		// float.Parse throws a FormatException on text that is not a number.
		float parsedValue = float.Parse(inputField.text);

		inputField.text = Mathf.Clamp(parsedValue, range.x, range.y).ToString();

		SetSliderValue(parsedValue);
	}

	private void SetSliderValue(float value)
	{
		// The inverse of the slider mapping, so a value of 15 in range 10 to 20 gives 0.5.
		slider.value = (value - range.x) / (range.y - range.x);
	}

	public void Test()
	{
		Debug.Log("Test");
	}

}
