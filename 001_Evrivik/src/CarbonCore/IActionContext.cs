/// <summary>
/// What an AI action works on (the actor that runs it).
/// </summary>
public interface IActionContext
{
}
