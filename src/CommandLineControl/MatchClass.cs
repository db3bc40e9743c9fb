namespace Blur.CommandLineControl
{
    /// <summary>
    /// How a suggestion matches the typed text; suggestions sort in this order.
    /// </summary>
    public enum MatchClass
    {
        Exact,
        Prefix,
        Substring,
        Other
    }
}
