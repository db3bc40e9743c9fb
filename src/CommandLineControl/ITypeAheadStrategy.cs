namespace Blur.CommandLineControl
{
    public interface ITypeAheadStrategy
    {
        TypeAhead TypeAhead(string priorText, string autoCompleteText, string listText);
    }
}
