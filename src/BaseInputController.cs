/*
 * Turns left-mouse-button state into four abstract callbacks that subclasses implement: press,
 * release, hold without movement, and drag. Update polls the mouse each frame. Every callback path
 * first stores its position in _prevInputPos. Because of that, drag and stay compare against the
 * previous frame's position rather than the press point, and any per-frame movement longer than
 * _dragThreshold counts as a drag.
 */
using UnityEngine;

public abstract class BaseInputController : MonoBehaviour {
    private bool _useTouches;
    private Rect _inputRect;
    private Vector2 _prevInputPos;

    [SerializeField] private float _dragThreshold = 0.1f;

    private void Update() {
        _ProcessMouseInput();
    }

    private void _InputStarted(Vector2 inputPosition) {
        _prevInputPos = inputPosition;
        _OnInputStarted(inputPosition);
    }

    private void _InputEnded(Vector2 inputPosition) {
        _prevInputPos = inputPosition;
        _OnInputEnded(inputPosition);
    }

    protected abstract void _OnInputStarted(Vector2 inputPos);
    protected abstract void _OnInputEnded(Vector2 inputPos);
    protected abstract void _OnInputStay(Vector2 inputPos);
    protected abstract void _OnInputDrag(Vector2 prevInputPos, Vector2 inputPos);


    private void _InputDrag(Vector2 prevInputPosition, Vector2 inputPosition) {
        _prevInputPos = inputPosition;
        _OnInputDrag(prevInputPosition, inputPosition);
    }

    private void _InputStay(Vector2 inputPosition) {
        _prevInputPos = inputPosition;
        _OnInputStay(inputPosition);
    }

    private void _ProcessMouseInput() {
        // While _useTouches is set, mouse polling is skipped entirely.
        if(_useTouches) {
            return;
        }
        if(Input.GetMouseButtonDown(0)) {
            _InputStarted(Input.mousePosition);
        }
        if(Input.GetMouseButtonUp(0)) {
            _InputEnded(Input.mousePosition);
        }
        // On the press frame this runs after _InputStarted has stored the same position, so the
        // offset is zero and the frame reports a stay.
        if(Input.GetMouseButton(0)) {
            var inputPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            var offset = _prevInputPos - inputPos;
            if (offset.magnitude > _dragThreshold) {
                _InputDrag(_prevInputPos, inputPos);
            } else {
                _InputStay(inputPos);
            }
        }
    }
}
