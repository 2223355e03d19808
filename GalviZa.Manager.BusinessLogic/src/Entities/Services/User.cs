/*
 * User account model with identity, lockout, two-factor, role, claim and external-login data. It
 * is exposed as a "user" authorization resource identified by Subject.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using GalviZa.Manager.BusinessLogic.Interfaces;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Entities.Services
{
    public class User : IAuthorizationResource
    {
        public User()
        {
        }

        /// <summary>
        /// Rejects a null username with ArgumentNullException but accepts an empty one.
        /// </summary>
        public User(string username)
        {
            Username = username ?? throw new ArgumentNullException(nameof(username));
        }


   
        /// <summary>
        /// Each new user gets a fresh GUID string as its subject.
        /// </summary>
        public string Subject { get; set; } = Guid.NewGuid().ToString();
        public string Username { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public IList<Role> Roles { get; set; } = new List<Role>();
        public bool IsBlocked { get; set; }
        public DateTimeOffset? LockoutEnd { get; set; }
        public bool LockoutEnabled { get; set; }
        public bool IsDeleted { get; set; }
        
        public bool TwoFactorEnabled { get; set; }
        public bool TotpEnabled { get; set; }
        
        public IList<Claim> Claims { get; set; } = new List<Claim>();
        
        /// <summary>
        /// Getter-only, so callers can add to or remove from this one list but cannot replace it.
        /// </summary>
        public IList<UserLoginInfo> Logins { get; } = new List<UserLoginInfo>();
        
        
        public string ResourceType => "user";
        public string ResourceIdentifier => Subject;
    }
}
