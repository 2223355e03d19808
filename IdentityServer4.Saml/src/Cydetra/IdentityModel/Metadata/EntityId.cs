/*
 * Wraps an entity identifier string; the Id setter rejects any value longer than 1024 characters,
 * and null is allowed.
 */
using System;

namespace Cydetra.IdentityModel.Metadata
{
    public class EntityId
    {
        private const int MaximumLength = 1024;
        private string id;

        public EntityId() { }

        public EntityId(string id) {
            this.Id = id;
        }

        public string Id
        {
            get => this.id;
            set
            {
                // A value of exactly 1024 characters passes, because only lengths above
                // MaximumLength throw.
                if (value != null && EntityId.MaximumLength < value.Length)
                {
                    throw new ArgumentException(string.Format("Id length must be less than {0}", (object)EntityId.MaximumLength), nameof(Id));
                }

                this.id = value;
            }
        }
    }
}
