/*
 * Declares converters from an input to a result, one untyped and internal and one generic over
 * input and output types.
 */
namespace JallaFen.LitJson
{
	internal delegate object ImporterFunc (object input);
    public delegate TValue ImporterFunc<TJson, TValue> (TJson input);
}
