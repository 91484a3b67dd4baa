namespace LorneZo.SimpleGarvaren
{
    /// <summary>
    /// A host command aimed at one line.
    /// </summary>
    public interface ISingleLineCommand : ISimpleGarvarenCommand, IToDirector
    {
        int LineNumber { get; }
    }
}
