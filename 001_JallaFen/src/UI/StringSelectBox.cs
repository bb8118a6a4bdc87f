/*
 * Specializes the generic select box for string values, listing them with StringList.
 */
using UnityEngine;

namespace JallaFen.UI
{
	[AddComponentMenu("JallaFen/UI/String Select Box")]
	public class StringSelectBox : BaseSelectBox<string, StringList>
	{
	}
}
