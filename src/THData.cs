/*
 * Base for data objects, with reflection-driven deep cloning and a helper that turns
 * comma-separated text into integers.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;

using WelveRex.Source.Engine;

namespace WelveRex
{
	internal class THData
	{
		public virtual THData DeepClone()
		{
			THData data = (THData)this.MemberwiseClone();
			// GetFields without flags returns only public fields. Nested THData values are cloned
			// recursively, while lists, arrays and other references stay shared with the source.
			FieldInfo[] fieldInfos = data.GetType().GetFields();
			foreach (FieldInfo fieldInfo in fieldInfos)
			{
				object fieldValue = fieldInfo.GetValue(this);
				if (fieldValue is THData)
				{
					THData dataClone = ((THData)fieldValue).DeepClone();
					fieldInfo.SetValue(data, dataClone);
				}
			}
			return data;
		}

		public static int[] ConvertStringToIntArray(string aString)
		{
			aString = aString.Trim();
			aString = aString.Replace(Environment.NewLine, "");
			aString = aString.Replace("\t", "");
			aString = aString.Replace(" ", "");
			char[] aChar = new char[] { ',' };
			string[] aStrings = aString.Split(aChar);

			// The last piece after splitting is skipped, so input must end with a comma. Example:
			// "1, 2,\t3," becomes "1,2,3,", which splits into "1", "2", "3" and "", giving {1, 2,
			// 3}. A piece that is not a number makes Convert.ToInt32 throw.
			int[] result = new int[aStrings.Length - 1];
			for (int i = 0; i < aStrings.Length - 1; i++)
			{
				result[i] = Convert.ToInt32(aStrings[i]);
			}

			return result;
		}
	}
}
