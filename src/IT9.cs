/// <summary>
/// Translates a key into the current language.
/// </summary>
public interface IT9
{
    string T(string text);
}
