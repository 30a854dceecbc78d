using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// UI stepper: the + and - buttons move value by step within minimum..maximum and raise
/// onValueChanged; setting value from code only updates the label.
/// </summary>
public class Numerator : MonoBehaviour {
    [System.Serializable]
    public class NumeratorEvent : UnityEvent<float> {}

    public float minimum = 0;
    public float maximum = 10;
    public float step = 1;
    public Text label;
    public NumeratorEvent onValueChanged = new NumeratorEvent();

    private float _value;

    public float value {
        get { return _value; }
        set {
            _value = Mathf.Clamp(value, minimum, maximum);
            if (label != null) label.text = _value.ToString();
        }
    }

    public void increaseClicked() {
        change(step);
    }

    public void decreaseClicked() {
        change(-step);
    }

    private void change(float delta) {
        float oldValue = _value;
        value = _value + delta;
        if (_value != oldValue) {
            onValueChanged.Invoke(_value);
        }
    }
}
