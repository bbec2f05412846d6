/*
 * Uses reflection to compare or copy the public properties of two objects of the same compile-time
 * type.
 */
using System.Collections.Concurrent;
using System.Reflection;

namespace IxreVex.Client.Common.Helpers;

public static class PropertiesHelper
{
    /// <summary>
    /// Caches readable and writable properties per type for UpdateProperties; AreEqual reflects
    /// afresh on each call.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, PropertyInfo[]> _propertyCache = new();

    /// <summary>
    /// Properties come from T, not the runtime type, and values are compared with object.Equals.
    /// Lists and other reference types without an Equals override therefore match only when they
    /// are the same instance, and two null objects give false.
    /// </summary>
    public static bool AreEqual<T>(T obj1, T obj2, List<string>? skip = null)
    {
        // Check for null objects
        if (obj1 is null || obj2 is null)
        {
            return false;
        }

        // Iterate over the properties of the object
        return typeof(T).GetProperties().All(prop =>
        {
            if (skip != null && skip.Contains(prop.Name))
            {
                return true; // skip this property
            }

            var value1 = prop.GetValue(obj1);
            var value2 = prop.GetValue(obj2);

            return Equals(value1, value2);
        });
    }

    /// <summary>
    /// Makes a shallow copy: reference values are assigned, not cloned. A setter runs only when its
    /// value differs, so unchanged properties trigger no setter side effects, and a null target or
    /// source throws.
    /// </summary>
    public static void UpdateProperties<T>(T target, T source, List<string>? exclude = null)
    {
        // Check for null objects
        if (target is null || source is null)
        {
            throw new ArgumentNullException("Both target and source objects must be non-null.");
        }

        // Iterate over the properties of the object
        var properties = _propertyCache.GetOrAdd(typeof(T), type =>
            type.GetProperties().Where(p => p.CanWrite && p.CanRead).ToArray());

        var props = exclude is not null
            ? properties.Where(p => !exclude.Contains(p.Name))
            : properties as IEnumerable<PropertyInfo>;

        foreach (var prop in props)
        {
            var sourceValue = prop.GetValue(source);
            var targetValue = prop.GetValue(target);

            if (!Equals(sourceValue, targetValue))
            {
                prop.SetValue(target, sourceValue);
            }
        }
    }
}
