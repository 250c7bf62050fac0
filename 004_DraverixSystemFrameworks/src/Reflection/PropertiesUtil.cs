/*
 * Reads and writes an object's public properties by reflection on its runtime type. Values travel
 * in a Hashtable keyed by property name. Single lookups are also offered, by property name or, as
 * a fallback, by public field name.
 */
using System;
using System.Collections;
using System.Reflection;

namespace Draverix.SystemFrameworks.Reflection
{
	public class PropertiesUtil
	{
		public PropertiesUtil()
		{
		}
		public static Hashtable GetProperties(object objectToReflect)
		{
			Type reflectType = objectToReflect.GetType();
			PropertyInfo[]	infos = reflectType.GetProperties();
			Hashtable result = new Hashtable();
			for (int i = 0; i < infos.Length; i++)
			{
				result.Add(infos[i].Name,infos[i].GetValue(objectToReflect, null)); 
			}
			return result;
		}

		public static void SetProperties(object objectToReflect, Hashtable hashProps)
		{
			Type reflectType = objectToReflect.GetType();

			PropertyInfo[]	infos = reflectType.GetProperties();
			for (int i = 0; i < infos.Length; i++)
			{
				if (infos[i].CanWrite)
				{
					// Every writable property is assigned. A name missing from hashProps reads as
					// null from the Hashtable, so that property receives null.
					infos[i].SetValue(objectToReflect, hashProps[infos[i].Name], null); 
				}
			}
		}
		public static object GetProperty(object objectToReflect, string nameOfProperty)
		{
			Type reflectType = objectToReflect.GetType();
			PropertyInfo info = reflectType.GetProperty(nameOfProperty);
			if (info != null)
			{
				return info.GetValue(objectToReflect,null);
			}
			return null;
		}
		/// <summary>
		/// Properties are checked before public fields. notFound separates "no such member" from a
		/// member whose value is null, since both return null.
		/// </summary>
		public static object GetPropertyOrMember(object objectToReflect, string nameOfPropertyOrMember, out bool notFound)
		{
			notFound = false;
			Type reflectType = objectToReflect.GetType();
			PropertyInfo info = reflectType.GetProperty(nameOfPropertyOrMember);
			if (info != null)
			{
				return info.GetValue(objectToReflect,null);
			}
			else
			{
				FieldInfo fieldInfo = reflectType.GetField(nameOfPropertyOrMember);
				if (fieldInfo != null)
				{
					return fieldInfo.GetValue(objectToReflect);
				}
				else
				{
					notFound = true;
				}
			}
			return null;
		}
	}
}
