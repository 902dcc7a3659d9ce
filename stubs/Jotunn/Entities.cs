namespace Jotunn.Entities;

public class CustomItem { }
public abstract class ConsoleCommand
{
    public abstract string Name { get; }
    public abstract string Help { get; }
    public virtual bool IsCheat => false;
    public abstract void Run(string[] args);
}
