namespace EvneBex.SharePoint.CamlQuery
{
    /// <summary>
    /// Specifies which sites various methods should query.
    /// </summary>
    public enum SiteQueryScope
    {
        /// <summary>
        /// No value.
        /// </summary>
        None = 0,
        /// <summary>
        /// Return all lists within the site collection.
        /// </summary>
        SiteCollection,
        /// <summary>
        /// Recusively traverses all sites within the site collection.
        /// </summary>
        Recursive,
    }
}
