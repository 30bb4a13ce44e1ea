// Stand-in for the SQLiteNetExtensions NuGet package, which cannot be had here; written for this app.
namespace SQLiteNetExtensions.Attributes
{
    using SQLite;

    using System;

    /// <summary>
    /// Marks a column that holds the primary key of a row of another table. The column is indexed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : IndexedAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ForeignKeyAttribute"/> class.
        /// </summary>
        /// <param name="foreignType">The model type whose primary key the column holds.</param>
        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType ?? throw new ArgumentNullException(nameof(foreignType));
        }

        /// <summary>
        /// Gets the model type whose primary key the column holds.
        /// </summary>
        public Type ForeignType { get; }
    }
}
