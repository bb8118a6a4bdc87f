/*
 * Declares callbacks that write an object to a JsonWriter, one untyped and internal and one
 * generic and public.
 */
using LitJson;

namespace JallaFen.LitJson
{
	internal delegate void ExporterFunc (object obj, JsonWriter writer);
    public delegate void ExporterFunc<T>(T obj, JsonWriter writer);
}
