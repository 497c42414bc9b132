namespace LanvoRo.Support
{
    /// <summary>
    /// Base of the add-in's commands. Each subclass overrides Execute and marks it with its
    /// [CommandMethod] name, so the host creates the class and runs Execute for that command.
    /// </summary>
    public abstract class ICadCommand
    {
        public abstract void Execute();
    }
}
