namespace ELVITRO.Software.IMAAPMobile.Models
{
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    using System.Collections.Generic;

    /// <summary>
    /// Route-risk feature. Its translated names are saved and deleted along with it through the
    /// cascade.
    /// </summary>
    public class RouteRiskFeatureViewType
    {
        /// <summary>
        /// Gets or sets Guid
        /// </summary>
        [PrimaryKey]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets route risk feature name.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<RouteRiskFeatureNameViewType> RouteRiskFeatureNames { get; set; }
    }

    /// <summary>
    /// Route-risk feature category. All operations cascade to its language names.
    /// </summary>
    public class RouteRiskFeatureCategoryViewType
    {
        /// <summary>
        /// Gets or sets Guid
        /// </summary>
        [PrimaryKey]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets route risk feature category name.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<RouteRiskFeatureCategoryNameViewType> RouteRiskFeatureCategoryNames { get; set; }
    }

    /// <summary>
    /// Category name in one language.
    /// </summary>
    public class RouteRiskFeatureCategoryNameViewType
    {
        /// <summary>
        /// Gets or sets primary key.
        /// </summary>
        [PrimaryKey]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets FK: RoutRiskFeatureCategoryId.
        /// </summary>
        [ForeignKey(typeof(RouteRiskFeatureCategoryViewType))]
        public long RouteRiskFeatureCategoryId { get; set; }

        /// <summary>
        /// Gets or sets FK: LanguageId.
        /// </summary>
        public short LanguageId { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// Feature name in one language.
    /// </summary>
    public class RouteRiskFeatureNameViewType
    {
        /// <summary>
        /// Gets or sets primary key.
        /// </summary>
        [PrimaryKey]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets FK: RoutRiskFeatureId.
        /// </summary>
        [ForeignKey(typeof(RouteRiskFeatureViewType))]
        public long RouteRiskFeatureId { get; set; }

        /// <summary>
        /// Gets or sets FK: LanguageId.
        /// </summary>
        public short LanguageId { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// RAG rating of a route-risk feature. All operations cascade to its language names.
    /// </summary>
    public class RouteRiskFeatureRagViewType
    {
        /// <summary>
        /// Gets or sets Guid
        /// </summary>
        [PrimaryKey]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets route risk RAG name.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<RouteRiskFeatureRagNameViewType> RouteRiskFeatureRagNames { get; set; }
    }

    /// <summary>
    /// RAG name in one language.
    /// </summary>
    public class RouteRiskFeatureRagNameViewType
    {
        /// <summary>
        /// Gets or sets primary key.
        /// </summary>
        [PrimaryKey]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets FK: RoutRiskFeatureRagId.
        /// </summary>
        [ForeignKey(typeof(RouteRiskFeatureRagViewType))]
        public long RouteRiskFeatureRagId { get; set; }

        /// <summary>
        /// Gets or sets FK: LanguageId.
        /// </summary>
        public short LanguageId { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }
    }
}
