/*
 * Aplicable tests yourParameter >= value2 for MinMax.Min, otherwise yourParameter <= value2; Sign
 * returns the matching symbol.
 */
using UnityEngine;

public static class MinMaxExtension
{
    public static bool Aplicable(this MinMax mbox, int yourParameter, int value2)
    {
        return mbox == MinMax.Min ? yourParameter >= value2 : value2 >= yourParameter;
    }

    public static string Sign(this MinMax m)
    {
        return m == MinMax.Min ? ">" : "<";
    }
}
