public enum WidthHeight
{
    Width,
    Height
}
