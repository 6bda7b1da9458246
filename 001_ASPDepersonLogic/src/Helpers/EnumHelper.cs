/*
 * Converts in both directions between enum values and the text of their Description attributes,
 * using reflection over the enum's fields.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace ASP.Deperson.Logic.Helpers
{
    /// <summary>
    /// Enum segéd metódusok
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// Enum description mező kiolvasása.
        /// </summary>
        /// <param name="value">enum érték</param>
        /// <returns>Enum description.</returns>
        public static string GetEnumDescription(this object value)
        {
            // Null and non-enum arguments are rejected first, because the field lookup below
            // depends on the value's type being an enum.
            if (value == null || !value.GetType().IsEnum)
            {
                throw new ArgumentException("Kötelező enum típusú paramétert megadni.");
            }

            Type enumType = value.GetType();
            // The field is found by the member name that ToString returns, so the value must equal
            // a single named member.
            FieldInfo field = enumType.GetField(value.ToString());
            DescriptionAttribute[] attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length == 0)
            {
                // Members without a Description fall back to their name.
                return value.ToString();
            }

            return attributes[0].Description;
        }

        /// <summary>
        /// Enum description mező keresése alapján enumot azonostja be.
        /// </summary>
        /// <typeparam name="T">enum típus</typeparam>
        /// <param name="description">description paraméter</param>
        /// <returns>Enum.</returns>
        public static T? TryParseDescriptionToEnum<T>(this String description)
            where T : struct, IConvertible
        {
            Type enumType = typeof(T);
            // The struct, IConvertible constraint also admits types such as int, so the enum check
            // has to happen at run time.
            if (!enumType.IsEnum)
            {
                throw new ArgumentException(String.Format("Type '{0}' is not Enum", enumType));
            }

            var values = typeof(T).GetFields(BindingFlags.Static | BindingFlags.Public)
                .Select(f => new { f, attribute = Attribute.GetCustomAttribute(f, typeof(DescriptionAttribute)) as DescriptionAttribute })
                .Where(f => f.attribute != null && f.attribute.Description == description)
                .Select(f => f.f.GetValue(null))
                .ToList();
            // Matching is exact and case-sensitive. A member without a Description never matches,
            // even by its name, and if several members share the text the first one found wins.
            return values.Any() ? (T?)values.First() : null;
        }
    }
}
