// Stand-in for the SQLiteNetExtensions NuGet package, which cannot be had here; written for this app.
namespace SQLiteNetExtensions.Attributes
{
    using System;

    /// <summary>
    /// Operations a relationship carries over to its related rows. The models only declare them;
    /// GetAllWithChildren reads every relationship whatever is set here.
    /// </summary>
    [Flags]
    public enum CascadeOperation
    {
        /// <summary>
        /// Nothing cascades.
        /// </summary>
        None = 0,

        /// <summary>
        /// Reading the row also reads the related rows.
        /// </summary>
        CascadeRead = 1,

        /// <summary>
        /// Inserting the row also inserts the related rows.
        /// </summary>
        CascadeInsert = 2,

        /// <summary>
        /// Every operation above.
        /// </summary>
        All = CascadeRead | CascadeInsert
    }
}
