/*
 * Admin access levels with explicit values from None = 0 to All = 7, each with a display name and
 * a description. Explicit numbers keep stored values stable if members are reordered. There is no
 * Flags attribute, so each value is a single choice; OR-ing 3 and 4 would give 7, which is All.
 */
using System.ComponentModel.DataAnnotations;

namespace GalviZa.Manager.BusinessLogic.Entities.Configuration
{
    public enum Permission
    {
        [Display(Name = "No Admin UI Access", Description = "Blocks all access to Admin UI")]
        None = 0,

        [Display(Name = "User Manager Read Only", Description = "Access to list and view users")]
        UserManagerReadOnly = 1,

        [Display(Name = "User Manager", Description = "Access to list, view users and allow edit")]
        UserManager = 2,

        /// <summary>
        /// Members 3 and 4 are shown to users as "Client Manager", not by their member names.
        /// </summary>
        [Display(Name = "Client Manager Read Only", Description = "Access to list and view clients, other resources and settings")]
        AuthorizationServerManagerReadOnly = 3,

        [Display(Name = "Client Manager", Description = "Access to list, view clients and other resources and settings and allow edit")]
        AuthorizationServerManager = 4,

        [Display(Name = "Auditer", Description = "Read only access to the audit log")]
        Auditer = 5,

        [Display(Name = "All Read Only", Description = "Read only access to all features")]
        AllReadOnly = 6,

        [Display(Name = "All", Description = "Access to all features")]
        All = 7,
    }
}
