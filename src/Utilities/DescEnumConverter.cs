using System;
using System.ComponentModel;
using System.Reflection;
using System.Globalization;

namespace WC3d {
	/// <summary>
	/// Converts text and numeric values to and from enumeration members, using the text 
	/// values from the Description attribute, if present.
	/// If no Description attribute is present then a ToString on the field value is used.
	/// </summary>
	public class DescEnumConverter : EnumConverter {
		public DescEnumConverter(Type type): base(type) {}

		// overload the CanConvertTo to support conversions to a string type
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
			return (destinationType == typeof(string));
		}

		// overload the CanConvertFrom to support conversions from a string type
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
			return (sourceType == typeof(string));
		}

		// overload the ConvertFrom to convert strings to enum members
		public override object ConvertFrom(ITypeDescriptorContext context,
			CultureInfo culture, object value) {

			// loop through the enumerable members
			foreach (FieldInfo fi in EnumType.GetFields()) {
				// get the description attribute of the field info element
				DescriptionAttribute dna = 
					(DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));
				// if we have a description which matches the source value, return the enummed value
				if (dna != null && (string)value == dna.Description) {
					return Enum.Parse(EnumType, fi.Name);
				}
			}
			//If it's a string, maybe it's the text for a valid enum
			return Enum.Parse(EnumType, (string)value); //will throw an exception if not valid
		}

		// overload the ConvertTo method to convert enum descriptions to strings
		public override object ConvertTo(ITypeDescriptorContext context,
			CultureInfo culture, object value, Type destinationType) {

			return GetDescription(EnumType, (Enum)value);
		}

		/// <summary>
		/// Obtains the description for a specified value in a specified enum type.
		/// </summary>
		/// <param name="aEnumType">Type of enumeration.</param>
		/// <param name="aValue">Value of enumeration).</param>
		/// <returns>The description of the value type.</returns>
		public static string GetDescription(Type aEnumType, Enum aValue) {
			DescriptionAttribute lAttribute = (DescriptionAttribute)Attribute.GetCustomAttribute(aEnumType.GetField(Enum.GetName(aEnumType, aValue)), typeof(DescriptionAttribute));
			return lAttribute != null ? lAttribute.Description : aValue.ToString();
		}

	}
}
