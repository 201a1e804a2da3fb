/// <summary>
/// Entity that can be referred to by a reference name string.
/// </summary>
public interface NameReferenceableEntity
{
	string getReferenceName();
}
