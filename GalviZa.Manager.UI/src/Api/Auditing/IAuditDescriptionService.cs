namespace GalviZa.Manager.Api.Auditing
{
    /// <summary>
    /// Produces the text that audit records store as their description.
    /// </summary>
    public interface IAuditDescriptionService
    {
        /// <summary>
        ///  Builds a human readable description of an object created.
        /// </summary>
        /// <param name="createObject">object created</param>
        string BuildCreateDescription<T>(T createObject);

        /// <summary>
        ///  Builds a human readable difference description of the objects passed in
        /// </summary>
        /// <param name="oldObject">the original object</param>
        /// <param name="newObject">the updated object</param>
        string BuildUpdateDifferencesDescription<T>(T oldObject, T newObject);
    }
}
