using System;
using System.Reflection;

namespace JALVATIA.ControleServices
{
    /// <summary>
    /// Maps enum members to and from the text of their [StringValue] attribute.
    /// </summary>
    public static class StringEnum
    {
        /// <summary>
        /// The [StringValue] text of the member, or "" when the value has none or is not declared.
        /// </summary>
        public static string GetStringValue(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            if (field == null)
                return "";
            StringValueAttribute[] attrs = (StringValueAttribute[])field.GetCustomAttributes(typeof(StringValueAttribute), false);
            return attrs.Length > 0 ? attrs[0].Value : "";
        }

        /// <summary>
        /// The member whose [StringValue] text is stringValue; unknown text throws.
        /// </summary>
        public static object Parse(Type type, string stringValue)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                StringValueAttribute[] attrs = (StringValueAttribute[])field.GetCustomAttributes(typeof(StringValueAttribute), false);
                if (attrs.Length > 0 && attrs[0].Value == stringValue)
                    return field.GetValue(null);
            }
            throw new ArgumentException("'" + stringValue + "' is no string value of " + type.Name);
        }

        public static bool IsStringDefined(Type type, string stringValue)
        {
            try
            {
                Parse(type, stringValue);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
