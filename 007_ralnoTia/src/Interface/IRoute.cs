namespace ralnoTia.Interface
{
    /// <summary>
    /// Route Interface
    /// </summary>
    interface IRoute
    {
        /// <summary>
        /// Get Route Path
        /// Route path include Controller name and API Method name. Example: api/Universal/Add .
        /// </summary>
        /// <returns>string</returns>
        string GetRoutePath();
    }
}
