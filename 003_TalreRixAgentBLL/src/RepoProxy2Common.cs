/*
 * Builds a shared-type object from a proxy object by reflection, copying each public property
 * whose name also exists on the target type. Enum values are carried over by name, and names the
 * target enum lacks are replaced and recorded in TypesWithUnknownValues. Arrays, generic lists and
 * classes from the proxy's namespace (or one containing "CloudBLL.BLL") are converted by calling
 * ToSharedType again through MakeGenericMethod, so whole object graphs are copied depth-first. The
 * recorded unknown values stay in the instance across calls and are meant for later checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;

namespace TalreRix.AgentBLL
{
    public class RepoProxy2Common
    {
        IErrorManager _ErrorManager;

        /// <summary>
        /// Keyed by target enum type, so a second unknown value of the same type overwrites the
        /// first.
        /// </summary>
        public Dictionary<Type, string> TypesWithUnknownValues;

        public RepoProxy2Common(IErrorManager errorManager)
        {
            _ErrorManager = errorManager;
            TypesWithUnknownValues = new Dictionary<Type, string>();
        }

        /// <summary>
        /// Copies all props and enums recursively (all their props etc.)
        /// </summary>
        public TSharedType ToSharedType<TProxy, TSharedType>(TProxy tProxy)
            where TSharedType : class, new()
        {
            // The target is created through its parameterless constructor, so target properties
            // with no matching proxy property keep their default values.
            var sharedType = new TSharedType();
            // Properties come from the static TProxy type, not from the runtime type of the
            // argument.
            var proxyProperties = typeof(TProxy).GetProperties();

            foreach (var pProxyProperty in proxyProperties)
            {
                var proxyPropVal = pProxyProperty.GetValue(tProxy, null);
                var pSharedTypeProp = typeof(TSharedType).GetProperty(pProxyProperty.Name);

                // A proxy property that has no same-named property on the target is dropped
                // silently.
                if (pSharedTypeProp == null)
                {
                    continue;                    
                }

                if (pSharedTypeProp.PropertyType.IsEnum)
                {
                    try
                    {
                        // Conversion goes through the text form, so it matches by member name;
                        // proxy enum "Full" becomes target enum "Full" whatever the two underlying
                        // numbers are.
                        proxyPropVal = Enum.Parse(pSharedTypeProp.PropertyType, proxyPropVal.ToString());
                    }
                    catch (ArgumentException)
                    {
                        // The value is kept for the repository's result validators. The repository's
                        // enums have no Unknown member: they get their default, and the validators
                        // fail the reply.
                        TypesWithUnknownValues[pSharedTypeProp.PropertyType] = proxyPropVal.ToString();
                        // When the target enum has no member named "Unknown", this Enum.Parse
                        // throws again, and that exception leaves the method.
                        proxyPropVal = pSharedTypeProp.PropertyType.Namespace == typeof(StorageSharedTypes.ResultType).Namespace
                            ? Activator.CreateInstance(pSharedTypeProp.PropertyType)
                            : Enum.Parse(pSharedTypeProp.PropertyType, "Unknown");
                    }
                }
                else if (pProxyProperty.PropertyType.IsArray
                    && pProxyProperty.PropertyType.Namespace == typeof(TProxy).Namespace
                    && proxyPropVal != null)
                {
                    // An array type reports its element type's namespace, so this branch handles
                    // arrays of proxy-namespace elements; every element is converted one by one
                    // into a new array of the target element type with the same length.
                    var toSharedTypeMethod = typeof(RepoProxy2Common).GetMethod("ToSharedType")
                        .MakeGenericMethod(pProxyProperty.PropertyType.GetElementType(), pSharedTypeProp.PropertyType.GetElementType());
                    var proxyArray = (Array)proxyPropVal;
                    var sharedTypeArray = Array.CreateInstance(pSharedTypeProp.PropertyType.GetElementType(), proxyArray.Length);
                    for (int i = 0; i < proxyArray.Length; i++)
                    {
                        sharedTypeArray.SetValue(toSharedTypeMethod.Invoke(this, new[] { proxyArray.GetValue(i) }), i);
                    }

                    proxyPropVal = sharedTypeArray;
                }
                else if (pProxyProperty.PropertyType.IsClass
                    && (pProxyProperty.PropertyType.Namespace.Contains("CloudBLL.BLL") || pProxyProperty.PropertyType.Namespace == typeof(TProxy).Namespace)
                    && proxyPropVal != null)
                {
                    var genericToSharedTypeMethod = typeof(RepoProxy2Common).GetMethod("ToSharedType");
                    var toSharedTypeMethod = genericToSharedTypeMethod
                        .MakeGenericMethod(pProxyProperty.PropertyType, pSharedTypeProp.PropertyType);
                    var methodParams = new object[] { proxyPropVal };

                    proxyPropVal = toSharedTypeMethod.Invoke(this, methodParams);
                }
                else if (typeof(IList).IsAssignableFrom(pProxyProperty.PropertyType)
                    && pProxyProperty.PropertyType.IsGenericType)
                {
                    var proxyList = proxyPropVal as IList;
                    if (proxyList != null)
                    {
                        var genericToSharedTypeMethod = typeof(RepoProxy2Common).GetMethod("ToSharedType");
                        var toSharedTypeMethod = genericToSharedTypeMethod
                            .MakeGenericMethod(pProxyProperty.PropertyType.GetGenericArguments()[0], pSharedTypeProp.PropertyType.GetGenericArguments()[0]);

                        // create List<PropType>
                        var type = typeof(List<>).MakeGenericType(pSharedTypeProp.PropertyType.GetGenericArguments()[0]);
                        var sharedTypeList = (IList)Activator.CreateInstance(type);

                        foreach (var item in proxyList)
                        {
                            var methodParams = new[] { item };
                            sharedTypeList.Add(toSharedTypeMethod.Invoke(this, methodParams));
                        }

                        proxyPropVal = sharedTypeList;
                    }
                }

                // Values from the branches that made no conversion are assigned unchanged, so
                // their types must already fit the target property or SetValue throws.
                pSharedTypeProp.SetValue(sharedType, proxyPropVal, null);
            }

            return sharedType;
        }
    }
}
