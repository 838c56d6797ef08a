/*
 * Each frame, reads one action's value from a CustomInputInstance and draws it as a horizontal bar
 * split into a negative and a positive part, with a numeric readout beside it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TeldaLin
{
public class InputActionVisualizer : MonoBehaviour
{
    private string value = "";
    public GameObject barContainer;
    public GameObject barNegative;
    public GameObject barPositive;
    public TMP_Text bindingText;
    public TMP_Text valueText;
    public CustomInputInstance inputInstance;
    public int actionIndex;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        float v = inputInstance.GetValue(actionIndex);
        float width = barContainer.GetComponent<RectTransform>().rect.width;
        // Each unit of value spans half the container width: with width 200, v = -0.5 gives size
        // -50, drawn as a 50-wide negative bar.
        float size = v*width*0.5f;
        if (v<0)
        {
            barNegative.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, -1*size);
            barPositive.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);
        }
        else
        {
            barPositive.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size);
            barNegative.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);
        }

        // The value is shown as a truncated percentage, so 0.756 becomes "75", and the text is
        // only reassigned when that string changes.
        value = ((int)(v*100)).ToString();
        if (value != valueText.text)
        {
            valueText.text = value;   
        }

    }
}
}
