/// <summary>
/// Pairs a condition with the element it guards. Subclasses define the condition, whether it always
/// holds, and its label. IsApplicableReqAndEl also requires the element itself to be applicable.
/// </summary>
public abstract class RequirementWithEl
{
    private readonly BaseElement _BaseElement;

    public bool WasSeen;

    public abstract bool AlwaysAplicable();

    public abstract bool IsApplicableOnlyReq(StoryProgress storyProgress);

    internal abstract string GetText(bool withColors = true);

    public RequirementWithEl(BaseElement baseElement)
    {
        _BaseElement = baseElement;
    }

    public bool IsApplicableReqAndEl(StoryProgress storyProgress)
    {
        // The requirement is checked first, and the element's check runs only when it holds.
        return IsApplicableOnlyReq(storyProgress) && BaseElement.IsApplicable(storyProgress);
    }

    public BaseElement BaseElement
    {
        get
        {
            return this._BaseElement;
        }
    }

    public override string ToString()
    {
        return "req: " + GetType().Name + " el: " + BaseElement.ToString();
    }
}
