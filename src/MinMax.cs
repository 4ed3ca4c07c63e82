public enum MinMax
{
    Min,
    Max
}
