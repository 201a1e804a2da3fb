/*
 * Objects write and read their state through a string-keyed dictionary, and can expose a reference
 * name and an id.
 */
using System.Collections.Generic;

public interface ISerialized
{
	void serialize(SerializationContext context, Dictionary<string, object> values);

	void deserialize(SerializationContext context, Dictionary<string, object> values);

	bool canBeReferenced();
	string getReferenceName();
	string getId();
	void setIsDeserialized(bool value);
}
