// Stands in for NGUI (the project's modified copy): UISlider, a progress bar the player can drag.
// Dragging is not among the host's inputs, so it behaves as its progress bar: value and onChange.
public class UISlider : UIProgressBar
{
}
