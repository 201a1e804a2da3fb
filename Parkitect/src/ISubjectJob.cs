/// <summary>
/// Job that exposes the buildable object it works on.
/// </summary>
public interface ISubjectJob
{
	BuildableObject subject { get; }
}
