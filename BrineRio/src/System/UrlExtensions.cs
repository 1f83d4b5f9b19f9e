namespace System
{
    /// <summary>
    /// Provides support methods for the System.Uri Extension methods.
    /// </summary>
    public static class UrlExtensions
    {
        /// <summary>
        /// Returns the Base of the Uri
        /// </summary>
        /// <param name="uri">The System.Uri object</param>
        /// <returns>The Base of the Uri, ex: http://mysite</returns>
        public static string GetBaseURL(this Uri uri)
        {
            return string.Format("{0}://{1}", uri.Scheme, uri.Authority);
        }
    }
}
