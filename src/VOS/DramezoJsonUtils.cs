using System.Reflection;

namespace TasksAndProjectsOutlookAddin.VOS
{
    public class DramezoJsonUtils
    {
        /// <summary>
        /// Copies each public property that the source can read and the target can write, matched
        /// by name and type; properties the other side lacks are skipped.
        /// </summary>
        public static void CopyObject(object source, object target)
        {
            foreach (PropertyInfo sourceProp in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!sourceProp.CanRead || !sourceProp.CanWrite || sourceProp.GetIndexParameters().Length != 0)
                {
                    continue;
                }

                foreach (PropertyInfo targetProp in target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (targetProp.Name == sourceProp.Name && targetProp.CanWrite
                        && targetProp.GetIndexParameters().Length == 0
                        && targetProp.PropertyType.IsAssignableFrom(sourceProp.PropertyType))
                    {
                        targetProp.SetValue(target, sourceProp.GetValue(source, null), null);
                        break;
                    }
                }
            }
        }
    }
}
