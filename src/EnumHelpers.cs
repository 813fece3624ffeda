/*
 * Checks that an enum value sets no bits outside the OR of all members defined by its type.
 */
using System;
using System.Linq;

namespace BraroLin.TSC
{
	public static class EnumHelpers
	{
		// метод проверяет валидность значения
		public static bool IsValid(this Enum value)
		{
			var values = Enum.GetValues(value.GetType()).Cast<dynamic>();
			return (values.Aggregate((e1, e2) => e1 | e2) & (dynamic)value) == (dynamic)value;
		}
	}
}
