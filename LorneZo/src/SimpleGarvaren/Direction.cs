namespace LorneZo.SimpleGarvaren
{
    /// <summary>
    /// Marks a command sent by the host to the Director.
    /// </summary>
    public interface IToDirector
    {
    }

    /// <summary>
    /// Marks a command sent by the Director to the host.
    /// </summary>
    public interface IFromDirector
    {
    }
}
