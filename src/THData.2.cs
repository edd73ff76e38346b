/*
 * Base for serializable data objects, providing a reflective deep copy and a parser for
 * comma-separated integer lists such as tile data.
 */
using System;
using Microsoft.Xna.Framework;
using System.Reflection;

namespace WelveRex
{
	[Serializable]
	class THData
	{
        public virtual THData DeepClone()
        {
            // Starts from a shallow copy, then replaces each public field holding a THData with
            // its own deep clone; other reference fields, such as arrays or lists, remain shared
            // with the source.
            THData thData = (THData)MemberwiseClone();

            Type t = thData.GetType();
            FieldInfo[] fields = t.GetFields();
            foreach (FieldInfo fi in fields)
            {
                object o = fi.GetValue(this);
                if (o is THData)
                {
                    THData tmp = (THData)o;
                    tmp = tmp.DeepClone();
                    fi.SetValue(thData, tmp);
                }
            }

            return thData;
        }

        public static int[] ConvertStringToIntArray(String aString)
        {
            aString = aString.Trim();
            aString = aString.Replace(Environment.NewLine, "");
            aString = aString.Replace("\t", "");
            aString = aString.Replace(" ", "");

            char[] delimiters = { ',' };
            string[] stringArray = aString.Split(delimiters);

            // The last split segment is skipped, so input is expected to end with a comma: "1,
            // 2,3," becomes [1,2,3] after whitespace removal.
            int[] tileData = new int[stringArray.Length-1];
            for (int i = 0; i < stringArray.Length-1; ++i)
            {
                tileData[i] = Convert.ToInt32(stringArray[i]);
            }

            return tileData;
        }
	}
}
