// Stand-in for SQLiteNetExtensions (package not served here): one [OneToMany]/[OneToOne] property of an entity,
// with the child's [ForeignKey] that points back at the owner.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions
{
    /// <summary>
    /// Describes one relationship property of an owner type, built by reflection once per owner
    /// type and cached. The child's key is the first public property whose ForeignKey type the
    /// owner can be assigned to, and construction throws if there is none. GetChildren and
    /// SetChildren convert between the property's value (a single object, an array or a list) and a
    /// plain list of non-null children.
    /// </summary>
    internal sealed class Relationship
    {
        private static readonly ConcurrentDictionary<Type, Relationship[]> _byOwnerType = new ConcurrentDictionary<Type, Relationship[]>();

        private Relationship(PropertyInfo property, RelationshipAttribute attribute, Type ownerType)
        {
            Property = property;
            Cascade = attribute.CascadeOperations;
            ToMany = attribute is OneToManyAttribute;
            ChildType = ToMany ? ElementType(property.PropertyType) : property.PropertyType;

            // The child names its owner by type; an owner matches a key declared for any of its base types.
            ChildKey = ChildType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => p.GetCustomAttribute<ForeignKeyAttribute>(true)?.ForeignType.IsAssignableFrom(ownerType) == true)
                ?? throw new InvalidOperationException(
                    $"{ChildType.Name} has no [ForeignKey] to {ownerType.Name} for the relationship {ownerType.Name}.{property.Name}.");
        }

        public PropertyInfo Property { get; }

        public CascadeOperation Cascade { get; }

        public bool ToMany { get; }

        public Type ChildType { get; }

        public PropertyInfo ChildKey { get; }

        public static Relationship[] Of(Type ownerType)
        {
            return _byOwnerType.GetOrAdd(ownerType, type => type
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(p => (property: p, attribute: p.GetCustomAttribute<RelationshipAttribute>(true)))
                .Where(r => r.attribute != null)
                .Select(r => new Relationship(r.property, r.attribute, type))
                .ToArray());
        }

        public List<object> GetChildren(object owner)
        {
            var value = Property.GetValue(owner);
            if (value == null)
            {
                return new List<object>();
            }

            return ToMany ? ((IEnumerable)value).Cast<object>().Where(c => c != null).ToList() : new List<object> { value };
        }

        public void SetChildren(object owner, IList<object> children)
        {
            if (!ToMany)
            {
                Property.SetValue(owner, children.FirstOrDefault());
                return;
            }

            var propertyType = Property.PropertyType;
            if (propertyType.IsArray)
            {
                var array = Array.CreateInstance(ChildType, children.Count);
                for (var i = 0; i < children.Count; i++)
                {
                    array.SetValue(children[i], i);
                }

                Property.SetValue(owner, array);
                return;
            }

            var listType = propertyType.IsInterface ? typeof(List<>).MakeGenericType(ChildType) : propertyType;
            var list = (IList)Activator.CreateInstance(listType);
            foreach (var child in children)
            {
                list.Add(child);
            }

            Property.SetValue(owner, list);
        }

        private static Type ElementType(Type collectionType)
        {
            if (collectionType.IsArray)
            {
                return collectionType.GetElementType();
            }

            if (collectionType.IsGenericType)
            {
                return collectionType.GetGenericArguments()[0];
            }

            throw new NotSupportedException($"A [OneToMany] property must be an array or a generic list, not {collectionType.Name}.");
        }
    }
}
