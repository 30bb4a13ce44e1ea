// Stand-in for the SQLiteNetExtensions NuGet package, which cannot be had here; written for this app.
namespace SQLiteNetExtensions.Attributes
{
    using SQLite;

    using System;

    /// <summary>
    /// Base of the relationship attributes. Being an <see cref="IgnoreAttribute"/>, it keeps
    /// sqlite-net from making a column of the property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class RelationshipAttribute : IgnoreAttribute
    {
        /// <summary>
        /// Gets or sets the operations that cascade to the related rows.
        /// </summary>
        public CascadeOperation CascadeOperations { get; set; }
    }

    /// <summary>
    /// A list of the rows of another table whose [ForeignKey] column holds this row's primary key.
    /// </summary>
    public class OneToManyAttribute : RelationshipAttribute
    {
    }

    /// <summary>
    /// One row of another table: either the one whose [ForeignKey] column holds this row's primary
    /// key, or the one whose primary key this row holds in a [ForeignKey] column.
    /// </summary>
    public class OneToOneAttribute : RelationshipAttribute
    {
    }

    /// <summary>
    /// A reference to a row this row holds a key of. The app only uses it to keep sqlite-net off
    /// the property; GetAllWithChildren does not read it.
    /// </summary>
    public class ManyToOneAttribute : RelationshipAttribute
    {
    }
}
