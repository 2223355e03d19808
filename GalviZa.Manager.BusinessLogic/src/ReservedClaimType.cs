/*
 * Names three reserved claim types as constants and describes a claim type by id, name,
 * description and value type, all of them read-only.
 */
using GalviZa.Identity;

namespace GalviZa.Manager.BusinessLogic;

public class ReservedClaimType
{
    public const string EmailVerified = "email_verified";
    public const string PhoneNumber = "phone_number";
    public const string PhoneNumberVerified = "phone_number_verified";
    
    /// <summary>
    /// The constructor is private, so instances can only be created inside this class.
    /// </summary>
    private ReservedClaimType(string id, 
        string name, 
        string description, 
        GalviZaClaimValueType valueType)
    {
        this.Id = id;
        this.Name = name;
        this.Description = description;
        this.ValueType = valueType;
    }

    public string Id { get; }
    public string Name { get; }
    public string Description { get; }
    public GalviZaClaimValueType ValueType { get; }
}
