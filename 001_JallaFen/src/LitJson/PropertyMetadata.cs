/*
 * Holds a reflected member, a flag that marks it as a field, and a Type.
 */
using System;


namespace JallaFen.LitJson
{
	internal struct PropertyMetadata
	{
		public System.Reflection.MemberInfo Info;
		public bool IsField;
		public Type Type;
	}
}
