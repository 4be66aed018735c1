/*
 * Shows a two-state toggle: a click flips isOn, then sets the label to onText or offText and the
 * image to onColor or offColor. Hovering tints the image with the hover colour for the current
 * state, and leaving restores the plain state colour.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class CustomToggle : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public bool isOn;

    [Space]
    public TextMeshProUGUI targetText;
    public string onText;
    public string offText;

    [Space]
    public Image targetGraphic;

    public Color onColor;
    public Color hoverOnColor;

    public Color offColor;
    public Color hoverOffColor;

    void Start()
    {
        targetText.text = isOn ? onText : offText;
        targetGraphic.color = isOn ? onColor : offColor;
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
    /// Implemented explicitly, so the event system reaches it through IPointerClickHandler rather
    /// than as a public method.
    /// </summary>
    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        isOn = !isOn;
        targetText.text = isOn ? onText : offText;
        targetGraphic.color = isOn ? onColor : offColor;
    }
}
