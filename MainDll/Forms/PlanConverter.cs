// How a plan shows in the PropertyGrid of the plan forms: what the plan keeps (the properties with a setter; the drawings are
// on their own tab), lists by their items and points by their coordinates. The lists, the objects in them and the GUIDs that
// tie the plan to the map are read-only; the values of the objects (a parcel's definition, block, kind...) can be edited.
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using AppComHelper;
using MainDll.general;

namespace MainDll
{
	public class PlanConverter : ExpandableObjectConverter
	{
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			if (value is IList list)
				return new PropertyDescriptorCollection(list.Cast<object>().Select((item, i) => (PropertyDescriptor)new Entry((i + 1).ToString(), item.GetType(), item, this)).ToArray());
			return new PropertyDescriptorCollection(TypeDescriptor.GetProperties(value, attributes).Cast<PropertyDescriptor>()
				.Where(p => value.GetType().GetProperty(p.Name).CanWrite && p.PropertyType != typeof(ClassMap))
				.Select(p => p.PropertyType == typeof(string) || p.PropertyType.IsPrimitive || p.PropertyType.IsEnum ? p : new Entry(p.Name, p.PropertyType, p.GetValue(value), p.PropertyType == typeof(Guid) ? (TypeConverter)new GuidConverter() : this))
				.ToArray());
		}

		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
			return context?.PropertyDescriptor?.PropertyType != typeof(DOUBLEPOINT);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType != typeof(string))
				return base.ConvertTo(context, culture, value, destinationType);
			DOUBLEPOINT? point = (value as ClassPoint)?.Coord ?? value as DOUBLEPOINT?;
			if (point != null)
				return string.Format(CultureInfo.InvariantCulture, "X = {0:0.00}; Y = {1:0.00}", point.Value.X, point.Value.Y);
			return value is IList list ? list.Count.ToString() : string.Empty;
		}

		/// <summary>
		/// A read-only row: a list item, or a property whose value is an object of the plan.
		/// </summary>
		private class Entry : PropertyDescriptor
		{
			private readonly Type type;
			private readonly object value;
			private readonly TypeConverter converter;

			public Entry(string name, Type type, object value, TypeConverter converter) : base(name, null)
			{
				this.type = type;
				this.value = value;
				this.converter = converter;
			}

			public override Type ComponentType => typeof(object);
			public override Type PropertyType => type;
			public override bool IsReadOnly => true;
			public override TypeConverter Converter => converter;
			public override object GetValue(object component) => value;
			public override void SetValue(object component, object value) { }
			public override bool CanResetValue(object component) => false;
			public override void ResetValue(object component) { }
			public override bool ShouldSerializeValue(object component) => false;
			public override object GetEditor(Type editorBaseType) => null;
		}
	}
}
