// Stand-in for the SQLiteNetExtensions NuGet package, which cannot be had here; written for this app.
namespace SQLiteNetExtensions.Extensions
{
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;

    /// <summary>
    /// Extension methods on <see cref="SQLiteConnection"/> used by the app's CrashDatabase.
    /// </summary>
    public static class ReadWriteExtensions
    {
        /// <summary>
        /// Reads the rows of table T that match the filter (all rows when it is null) and fills their
        /// [OneToMany] and [OneToOne] properties. OneToMany lists are never null. When recursive is
        /// set, the related rows get their own relationships filled the same way.
        /// </summary>
        public static List<T> GetAllWithChildren<T>(this SQLiteConnection connection, Expression<Func<T, bool>> filter = null, bool recursive = false)
            where T : new()
        {
            var query = connection.Table<T>();
            var rows = filter == null ? query.ToList() : query.Where(filter).ToList();
            foreach (var row in rows)
            {
                LoadChildren(connection, row, recursive, new HashSet<Type>());
            }

            return rows;
        }

        /// <summary>
        /// Deletes each object by its primary key, in one transaction.
        /// </summary>
        public static void DeleteAll(this SQLiteConnection connection, IEnumerable objects)
        {
            if (objects == null)
            {
                throw new ArgumentNullException(nameof(objects));
            }

            connection.RunInTransaction(() =>
            {
                foreach (var item in objects)
                {
                    connection.Delete(item);
                }
            });
        }

        /// <summary>
        /// Fills the relationship properties of one row. Types already on the path are not read
        /// again, so a pair of models that point at each other cannot loop.
        /// </summary>
        private static void LoadChildren(SQLiteConnection connection, object row, bool recursive, HashSet<Type> path)
        {
            var type = row.GetType();
            path.Add(type);
            foreach (var property in type.GetRuntimeProperties().Where(p => p.CanWrite))
            {
                var relationship = property.GetCustomAttribute<RelationshipAttribute>(true);
                object loaded;
                if (relationship is OneToManyAttribute)
                {
                    loaded = LoadOneToMany(connection, row, property);
                }
                else if (relationship is OneToOneAttribute)
                {
                    loaded = LoadOneToOne(connection, row, property);
                }
                else
                {
                    continue;
                }

                property.SetValue(row, loaded);
                if (recursive && loaded != null)
                {
                    var children = loaded as IEnumerable ?? new[] { loaded };
                    foreach (var child in children.Cast<object>().Where(c => !path.Contains(c.GetType())))
                    {
                        LoadChildren(connection, child, true, new HashSet<Type>(path));
                    }
                }
            }
        }

        /// <summary>
        /// Reads the rows of the list's element type whose [ForeignKey] to the row's type holds the
        /// row's primary key.
        /// </summary>
        private static IList LoadOneToMany(SQLiteConnection connection, object row, PropertyInfo property)
        {
            var childType = property.PropertyType.IsGenericType ? property.PropertyType.GetGenericArguments()[0] : null;
            var listType = childType == null ? null : typeof(List<>).MakeGenericType(childType);
            if (listType == null || !property.PropertyType.IsAssignableFrom(listType))
            {
                throw new NotSupportedException($"[OneToMany] {row.GetType().Name}.{property.Name} must be a List<T>.");
            }

            var foreignKey = FindForeignKey(childType, row.GetType());
            if (foreignKey == null)
            {
                throw new InvalidOperationException($"[OneToMany] {row.GetType().Name}.{property.Name}: {childType.Name} has no [ForeignKey(typeof({row.GetType().Name}))].");
            }

            var list = (IList)Activator.CreateInstance(listType);
            foreach (var child in QueryByColumn(connection, childType, foreignKey, PrimaryKeyValue(connection, row)))
            {
                list.Add(child);
            }

            return list;
        }

        /// <summary>
        /// Reads the related row: by the [ForeignKey] the row holds to the property's type, or else
        /// the first row of that type whose [ForeignKey] holds the row's primary key.
        /// </summary>
        private static object LoadOneToOne(SQLiteConnection connection, object row, PropertyInfo property)
        {
            var targetType = property.PropertyType;
            var ownKeys = row.GetType().GetRuntimeProperties()
                .Where(p => p.GetCustomAttribute<ForeignKeyAttribute>(true)?.ForeignType == targetType)
                .ToList();
            if (ownKeys.Count > 1)
            {
                throw new InvalidOperationException($"[OneToOne] {row.GetType().Name}.{property.Name}: more than one [ForeignKey(typeof({targetType.Name}))].");
            }

            if (ownKeys.Count == 1)
            {
                var key = ownKeys[0].GetValue(row);
                return key == null ? null : connection.Find(key, connection.GetMapping(targetType));
            }

            var foreignKey = FindForeignKey(targetType, row.GetType());
            if (foreignKey == null)
            {
                throw new InvalidOperationException($"[OneToOne] {row.GetType().Name}.{property.Name}: no [ForeignKey] links {row.GetType().Name} and {targetType.Name}.");
            }

            return QueryByColumn(connection, targetType, foreignKey, PrimaryKeyValue(connection, row)).FirstOrDefault();
        }

        /// <summary>
        /// The single property of childType marked [ForeignKey(typeof(parentType))], or null.
        /// </summary>
        private static PropertyInfo FindForeignKey(Type childType, Type parentType)
        {
            var keys = childType.GetRuntimeProperties()
                .Where(p => p.GetCustomAttribute<ForeignKeyAttribute>(true)?.ForeignType == parentType)
                .ToList();
            if (keys.Count > 1)
            {
                throw new InvalidOperationException($"{childType.Name} has more than one [ForeignKey(typeof({parentType.Name}))].");
            }

            return keys.FirstOrDefault();
        }

        private static object PrimaryKeyValue(SQLiteConnection connection, object row)
        {
            var primaryKey = connection.GetMapping(row.GetType()).PK;
            if (primaryKey == null)
            {
                throw new InvalidOperationException($"{row.GetType().Name} has no [PrimaryKey].");
            }

            return primaryKey.GetValue(row);
        }

        private static List<object> QueryByColumn(SQLiteConnection connection, Type type, PropertyInfo property, object value)
        {
            var mapping = connection.GetMapping(type);
            var column = mapping.FindColumnWithPropertyName(property.Name);
            return connection.Query(mapping, $"select * from \"{mapping.TableName}\" where \"{column.Name}\" = ?", value);
        }
    }
}
