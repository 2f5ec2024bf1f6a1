namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Common types/utility functions.
    /// </summary>
    public class CommonTypesUtil
    {
        /// <summary>
        /// Verifies the status.
        /// </summary>
        /// <returns><c>true</c>, if status was okayed, <c>false</c> otherwise.</returns>
        /// <param name="status">Status code to evaluate.</param>
        public static bool StatusIsSuccess(ResponseStatus status)
        {
            // Only positive status values count as success. Zero and negative values are failures.
            return status > 0;
        }
    }
}
