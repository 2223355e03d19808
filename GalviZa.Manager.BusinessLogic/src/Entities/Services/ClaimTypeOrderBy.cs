/*
 * Sort orders for claim type lists: ascending and descending for four fields, each with a display
 * name for selection in a UI.
 */
using System.ComponentModel.DataAnnotations;

namespace GalviZa.Manager.BusinessLogic.Entities.Services
{
    public enum ClaimTypeOrderBy
    {
        [Display(Name = "Name asc")]
        NameAscending,
        
        [Display(Name = "Name desc")]
        NameDescending,
        
        /// <summary>
        /// The member is spelt RequiredAcending, and code must use that exact spelling.
        /// </summary>
        [Display(Name = "Required asc")]
        RequiredAcending,
        
        [Display(Name = "Required desc")]
        RequiredDescending,
        
        /// <summary>
        /// From here the display names switch from asc and desc to full words.
        /// </summary>
        [Display(Name = "ValueType acending")]
        ValueTypeAscending,
        
        [Display(Name = "ValueType descending")]
        ValueTypeDescending,
        
        [Display(Name = "UserEditable asc")]
        UserEditableAscending,
        
        [Display(Name = "UserEditable desc")]
        UserEditableDescending
    }
}
