using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SettingsSlider : MonoBehaviour {
  public Vector2 range;

  [Header("References")]
  public Slider slider;

  public InputField inputField;

  public UnityEvent OnChange = new UnityEvent();
  void Invoke() {
    OnChange.Invoke();
  }
  public void SetValue(float value) {
    inputField.text = value.ToString();
    SetSliderValue(value);
  }
  public void UpdateSettings_Slider() {
    // Maps the 0–1 slider onto range, e.g. range (10, 50) with the slider at 0.25 gives 20. Only
    // this path raises OnChange.
    inputField.text = Mathf.Lerp(range.x, range.y, slider.value).ToString();
    Debug.Log("Slider");
    Invoke();
  }
  public void UpdateSettings_InputField() {
    Debug.Log("Input");
    // Non-numeric text throws. The field shows the clamped value while the slider gets the
    // unclamped one.
    float value = float.Parse(inputField.text);
    inputField.text = Mathf.Clamp(value, range.x, range.y).ToString();
    SetSliderValue(value);
  }
  void SetSliderValue(float value) {
    // The inverse of the Lerp above, e.g. 30 in (10, 50) gives 0.5.
    slider.value = (value - range.x) / (range.y - range.x);
  }
  public void Test() {
    Debug.Log("Test");
  }
}
