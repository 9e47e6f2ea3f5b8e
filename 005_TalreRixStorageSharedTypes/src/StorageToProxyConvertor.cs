/*
 * Copies public property values by name into a new instance of another type using reflection, and
 * converts enum values when the two enum types differ.
 */
using System;

namespace TalreRix.StorageSharedTypes
{
    public class StorageToProxyConvertor
    {
        public static TShare ToShare<TProxy, TShare>(TProxy tProxy)
            where TShare : new()
        {
            TShare tShare = new TShare();

            var type1Properties = typeof(TProxy).GetProperties();
            foreach (var propertyInfo in type1Properties)
            {
                var propertyValue = propertyInfo.GetValue(tProxy, null);

                // Properties that the target lacks are skipped; fields are not copied at all.
                var propertyInfoShare = typeof(TShare).GetProperty(propertyInfo.Name);

                if (propertyInfoShare != null)
                {
                    // Converts by numeric value; e.g. a source enum member with value 3 becomes
                    // the target member whose value is 3.
                    if (propertyInfoShare.PropertyType.IsEnum && propertyValue is Enum &&
                        propertyValue.GetType() != propertyInfoShare.PropertyType)
                    {
                        propertyValue = Enum.ToObject(propertyInfoShare.PropertyType, propertyValue);
                    }

                    // E.g. the value 7 in a target enum whose members stop at 5 is replaced by
                    // that enum's 0 value.
                    if (propertyInfoShare.PropertyType.IsEnum &&
                        !Enum.IsDefined(propertyInfoShare.PropertyType, propertyValue))
                    {
                        // there is no value of this type in the enum, so select the first one
                        propertyValue = Enum.ToObject(propertyInfoShare.PropertyType, 0);
                    }

                    propertyInfoShare.SetValue(tShare, propertyValue, null);
                }
            }

            return tShare;
        }
    }
}
