namespace ELVITRO.Software.IMAAPMobile.Models
{
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    /// <summary>
    /// Model class to hold route risk master data.
    /// </summary>
    public class RouteRiskMaster
    {
        /// <summary>
        /// Gets or sets primary key for the row
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the route risk feature id.
        /// </summary>
        [ForeignKey(typeof(RouteRiskFeatureViewType))]
        public long RouteRiskFeatureId { get; set; }


        /// <summary>
        /// Gets or sets the route risk feature category id.
        /// </summary>
        [ForeignKey(typeof(RouteRiskFeatureCategoryViewType))]
        public long RouteRiskFeatureCategoryId { get; set; }


        /// <summary>
        /// Gets or sets the route risk feature RAG id.
        /// </summary>
        [ForeignKey(typeof(RouteRiskFeatureRagViewType))]
        public long RouteRiskFeatureRagId { get; set; }

        /// <summary>
        /// Gets or sets the route risk feature icon.
        /// </summary>
        public byte[] Icon { get; set; }

        /// <summary>
        /// Gets or sets the route risk feature icon extension.
        /// Only for reference, as the file will be stored in the Pin directory
        /// </summary>
        public string IconFileName { get; set; }

        /// <summary>
        /// Gets or sets the RouteRiskFeature view type.
        /// </summary>
        [OneToOne]
        public RouteRiskFeatureViewType RouteRiskFeatureViewType { get; set; }

        /// <summary>
        /// Gets or sets the Route Risk Feature Category View Type.
        /// </summary>
        [OneToOne]
        public RouteRiskFeatureCategoryViewType RouteRiskFeatureCategoryViewType { get; set; }
        
        /// <summary>
        /// Gets or sets the Route Risk Feature RAG View Type.
        /// </summary>
        [OneToOne]
        public RouteRiskFeatureRagViewType RouteRiskFeatureRagViewType { get; set; }
    }
}
