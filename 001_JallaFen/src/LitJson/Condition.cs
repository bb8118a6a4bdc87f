/*
 * Names five states: in an array, in an object, not a property, a property, and a value.
 */
namespace JallaFen.LitJson
{
	internal enum Condition
	{
		InArray,
		InObject,
		NotAProperty,
		Property,
		Value
	}
}
