/*
 * Declares a parameterless factory delegate that returns an IJsonWrapper.
 */
using LitJson;

namespace JallaFen.LitJson
{
	public delegate IJsonWrapper WrapperFactory ();
}
