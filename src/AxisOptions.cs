/// <summary>
/// Chooses the axes an input follows: Both 0, Horizontal 1, Vertical 2.
/// </summary>
public enum AxisOptions { Both, Horizontal, Vertical }
