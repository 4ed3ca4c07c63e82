/// <summary>
/// Holds a nested Type enum whose only value is Popup.
/// </summary>
public class View {
    public enum Type {
        Popup
    }
}
