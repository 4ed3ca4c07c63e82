using UnityEngine;
/// <summary>
/// Trick to make boxes in editor readonly. 
/// Similar effect might be achieved by OnValidateAttribute,
/// but it is not probably worth complicate that
/// </summary>
public class ReadOnlyAttribute : PropertyAttribute
{
    
}
