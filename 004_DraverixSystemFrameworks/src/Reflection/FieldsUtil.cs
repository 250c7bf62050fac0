/*
 * Reflection helpers that read public fields of an object's runtime type. GetStaticPublicFields
 * lists the names of public static fields, including inherited ones through FlattenHierarchy.
 * GetAllPublicFields returns the public static and instance fields, or an empty array for null.
 * GetFieldValue reads one field by name.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Specialized;
using System.Reflection;

namespace Draverix.SystemFrameworks.Reflection
{
	public class FieldsUtil
	{
		
		public FieldsUtil()
		{
		}
		public static StringCollection GetStaticPublicFields(object objectToReflect)
		{
				Type targetType = objectToReflect.GetType();
		
				FieldInfo[] fieldInfo =targetType.GetFields(BindingFlags.GetField | BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Static);

				StringCollection fields = new StringCollection();

				for(int i = 0;i < fieldInfo.Length; i++)
				{
					fields.Add(fieldInfo[i].Name);
				}
				return fields;

		}

		public static FieldInfo[] GetAllPublicFields(object objectToReflect)
		{
			if(objectToReflect == null)
			{
				return (new FieldInfo[0]);
			}
			else
			{
				Type targetType = objectToReflect.GetType();
				return (targetType.GetFields());
			}
		}
		public static object GetFieldValue(object objectToReflect,string fieldName)
		{
			// A null object or a name with no public field ends in a NullReferenceException.
			return (objectToReflect.GetType().GetField(fieldName)).GetValue(objectToReflect);
		}
	}
}
