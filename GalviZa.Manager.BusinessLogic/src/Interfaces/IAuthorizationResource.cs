namespace GalviZa.Manager.BusinessLogic.Interfaces
{
    public interface IAuthorizationResource
    {
        /// <summary>
        /// This should return the model to and name of the attribute 
        /// when passing through enforcement for model property changes.
        /// It will be one of <see cref="Constants.AuthorizationResourceTypes"/>
        /// </summary>
        string ResourceType { get; }

        /// <summary>
        /// Identifier recorded for the resource, such as a CSV file label.
        /// </summary>
        string ResourceIdentifier { get; }
    }
}
