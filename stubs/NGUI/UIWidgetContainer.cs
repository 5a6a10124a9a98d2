// Stands in for NGUI (the project's modified copy): UIWidgetContainer, the base of buttons, toggles,
// progress bars, grids and tables. In this copy it derives from the project's own UIView, so windows
// can collect and bind these views too.
public class UIWidgetContainer : UIView
{
}
