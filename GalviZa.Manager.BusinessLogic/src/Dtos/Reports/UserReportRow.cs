/*
 * Holds one row of a user report: id, username, full name and email. The constructor fixes all
 * four, since every property is get-only.
 */
namespace GalviZa.Manager.BusinessLogic.Dtos.Reports;

public class UserReportRow
{
    public UserReportRow(string id, string username, string fullName, string email)
    {
        Id = id;
        Username = username;
        FullName = fullName;
        Email = email;
    }

    public string Id { get; }
        
    public string Username { get; }
        
    public string FullName { get; }
        
    public string Email { get; }
}
