using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using GalviZa.Manager.BusinessLogic.Entities.Licensing;
using GalviZa.Manager.BusinessLogic.Interfaces.Identity;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Licensing;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;

namespace GalviZa.Manager.BusinessLogic.Logic.Services
{
    /// <summary>
    /// Decodes and verifies the configured licence key, then checks it against the expiry date, the
    /// authority URL and the user and client counts. The result is cached until RemoveFromCache is
    /// called.
    /// </summary>
    public class LicenseService : ILicenseService
    {
        private readonly IDigitalSignature digitalSignature;
        private readonly ILogger<LicenseService> logger;
        private IMemoryCache cache;
        private readonly LicensingOptions licensingOptions;
        private readonly IIdentityUnitOfWorkFactory uowFactory;
        private readonly IIdentityServerUnitOfWorkFactory idsUowFactory;
        
        /// <summary>
        /// The byte converter
        /// </summary>
        private readonly UTF8Encoding byteConverter = new UTF8Encoding();
        /// <summary>
        /// The separator
        /// </summary>
        private readonly string separator = "|";

        /// <summary>
        /// The format
        /// </summary>
        private readonly string format = "dd/MM/yyyy";

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseService"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="cache">The memory cache.</param>
        /// <param name="optionsAccessor">The options accessor.</param>
        /// <param name="uowFactory">The uow factory.</param>
        /// <param name="idsUowFactory">The ids uow factory.</param>
        /// <param name="digitalSignature">The digital signature.</param>
        /// <exception cref="System.ArgumentNullException">
        /// logger
        /// or
        /// cache
        /// or
        /// uowFactory
        /// or
        /// idsUowFactory
        /// </exception>
        public LicenseService(ILogger<LicenseService> logger, IMemoryCache cache, IOptions<LicensingOptions> optionsAccessor, IIdentityUnitOfWorkFactory uowFactory, IIdentityServerUnitOfWorkFactory idsUowFactory, IDigitalSignature digitalSignature)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.cache = cache ?? throw new ArgumentNullException(nameof(cache));
            this.uowFactory = uowFactory ?? throw new ArgumentNullException(nameof(uowFactory));
            this.idsUowFactory = idsUowFactory ?? throw new ArgumentNullException(nameof(idsUowFactory));
            this.licensingOptions = optionsAccessor.Value;
            this.digitalSignature = digitalSignature;
        }

        /// <summary>
        /// Joins the license string.
        /// </summary>
        /// <param name="license">The license.</param>
        /// <returns></returns>
        private string JoinLicenseString(LicenseEntity license)
        {
            // Rebuilds the exact text that was signed, for example
            // "HOST.EXAMPLE|5|10|31/12/2030|". The field order, the date format and the trailing
            // separator must match the signer byte for byte, or verification fails. A null limit
            // joins as an empty field. AuthorityURL has already been upper-cased, so the signed
            // text must use the upper-case URL.
            return string.Join(separator, license.AuthorityURL, license.MaxClients, license.MaxUsers, license.HardExpiryDate.ToString(format, new CultureInfo("en-GB"))) + separator; // need this final separator
        }

        /// <summary>
        /// Verifies the license signature.
        /// </summary>
        /// <param name="enteredLicense">The entered license.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">\nLicense string is empty</exception>
        public LicenseEntity VerifyLicenseSignature(string enteredLicense)
        {
            try
            {
                if (string.IsNullOrEmpty(enteredLicense))
                {
                    throw new ArgumentException("\nLicense string is empty");
                }
                // The key is Base64 of UTF-8 text laid out as
                // "url|clients|users|dd/MM/yyyy|signature". Invalid Base64 throws FormatException,
                // which is logged and rethrown.
                var base64Decoded = byteConverter.GetString(Convert.FromBase64String(enteredLicense));// encode entered license string and decode it
                logger.LogInformation($"\n\nLicense original:{base64Decoded}");

                // The parsed fields are only trusted after the signature check below.
                var decodedLicense = RetrieveLicenseInformation(base64Decoded);

                // Verification runs over the rebuilt text, not the decoded input. Differences in
                // spacing or letter case that parsing removes therefore do not affect the result.
                var joinedLicenseString = JoinLicenseString(decodedLicense);
                logger.LogInformation($"\n\nLicense allowed:{joinedLicenseString}");

                var encoded = byteConverter.GetBytes(joinedLicenseString);
                var signedData = Convert.FromBase64String(decodedLicense.Signature);
                bool result = digitalSignature.VerifySignature(encoded, signedData);

                // A good signature leaves the status at 0, meaning not yet evaluated.
                // UpdateLicenseStatus later turns 0 into Valid.
                decodedLicense.LicenseStatus = result == true ? default(LicenseStatus) : LicenseStatus.InvalidCertificate;

                return decodedLicense;
            }
            catch (Exception e)
            {
                logger.LogError("\n\nThere was an issue when verifying the license signature:" + e);
                throw;
            }
        }

        /// <summary>
        /// Retrieves the license information.
        /// </summary>
        /// <param name="licenseString">The license string.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.FormatException"></exception>
        /// <exception cref="System.ArgumentOutOfRangeException"></exception>
        private LicenseEntity RetrieveLicenseInformation(string licenseString)
        {
            try
            {
                // The limit of 5 keeps any text after the fourth '|' inside the signature field. A
                // key with fewer than five fields makes ElementAt throw
                // ArgumentOutOfRangeException.
                var retreivedLicense = licenseString.Split(new[] { '|' }, 5).Select(s => s.Trim());
                var licenseArray = (retreivedLicense as IList<string>) ?? retreivedLicense.ToList();

                var authorityUrl = licenseArray.ElementAt(0);
                var numberOfClients = licenseArray.ElementAt(1);
                var numberOfUsers = licenseArray.ElementAt(2);
                var hardExpiryDate = licenseArray.ElementAt(3);
                var signature = licenseArray.ElementAt(4);

                // An empty count field means unlimited and gives null. Non-numeric text throws
                // FormatException. A value beyond int range throws OverflowException, which is
                // caught by the general handler.
                bool noUsers = GetNumberOfUsers(numberOfUsers, out int? maxUsers);
                bool noClients = GetNumberOfClients(numberOfClients, out int? maxClients);
                // The date must be exactly dd/MM/yyyy, for example "31/12/2030". The en-GB format
                // used when rebuilding gives the same text, so both sides agree.
                var expiryDate = DateTime.ParseExact(hardExpiryDate, format, CultureInfo.InvariantCulture);

                // An empty URL field yields the wildcard flag.
                var licenseType = SetLicenseType(noUsers, noClients, authorityUrl);

                return new LicenseEntity
                {
                    AuthorityURL = authorityUrl.ToUpper(),
                    MaxClients = maxClients,
                    MaxUsers = maxUsers,
                    HardExpiryDate = expiryDate,
                    Signature = signature,
                    LicenseType = licenseType
                };
            }
            catch (ArgumentNullException e)
            {
                logger.LogError("\n\nThere was an issue when attempting to parse the license information. Some information is null." + e);
                throw;
            }
            catch (FormatException e)
            {
                logger.LogError("\n\nThere was an issue when attempting to parse the license information. This is usually caused by incorrect information within the license:" + e);
                throw;
            }
            catch (ArgumentOutOfRangeException e)
            {
                logger.LogError("\n\nThere was an issue when attempting to parse the license information. This may be due to an incorrectly formed license string:" + e);
                throw;
            }
            catch (Exception e)
            {
                logger.LogError("\n\nThere was an issue when attempting to parse the license information:" + e);
                throw;
            }
        }

        /// <summary>
        /// Gets the number of users.
        /// </summary>
        /// <param name="userCount">The user count.</param>
        /// <param name="maxUsers">The maximum users.</param>
        /// <returns></returns>
        private static bool GetNumberOfUsers(string userCount, out int? maxUsers)
        {
            // Only null or empty text counts as unlimited. Whitespace has already been trimmed
            // away by the caller.
            var noUsers = string.IsNullOrEmpty(userCount);

            if (noUsers)
            {
                maxUsers = null;
                return noUsers;
            }

            maxUsers = int.Parse(userCount);
            return noUsers;
        }

        /// <summary>
        /// Gets the number of clients.
        /// </summary>
        /// <param name="clientCount">The client count.</param>
        /// <param name="maxClients">The maximum clients.</param>
        /// <returns></returns>
        private static bool GetNumberOfClients(string clientCount, out int? maxClients)
        {
            var noClients = string.IsNullOrEmpty(clientCount);

            if (noClients)
            {
                maxClients = null;
                return noClients;
            }

            maxClients = int.Parse(clientCount);
            return noClients;
        }

        /// <summary>
        /// Sets the type of the license.
        /// Determines which license type applies to this license based upon 
        /// whether it has an unlimited amount of users, clients and allows a wildcard
        /// request of an authority URL.
        /// </summary>
        /// <param name="noUsers">if set to <c>true</c> [no users].</param>
        /// <param name="noClients">if set to <c>true</c> [no clients].</param>
        /// <param name="authorityUrl">The authority URL.</param>
        /// <returns></returns>
        private static LicenseType SetLicenseType(bool noUsers, bool noClients, string authorityUrl)
        {
            // Flags are combined with OR. When none apply, the result is Standard, so Standard
            // never appears together with another flag.
            LicenseType licenseType = 0;
            // No users means that an unlimited number of users are allowed
            if (noUsers)
            {
                licenseType |= LicenseType.UnlimitedUsers;
            }

            // No clients means that an unlimited number of clients are allowed
            if (noClients)
            {
                licenseType |= LicenseType.UnlimitedClients;
            }

            // If no authority url is provided then any authority URL is accepted
            if (string.IsNullOrEmpty(authorityUrl))
            {
                licenseType |= LicenseType.WildcardAuthorityUrl;
            }

            return licenseType == 0 ? LicenseType.Standard : licenseType;
        }

        /// <summary>
        /// Call this after the configured key changes. Otherwise GetAndValidateLicense keeps
        /// returning the cached result.
        /// </summary>
        public void RemoveFromCache()
        {
            Caching<LicenseEntity>.CacheRemove(cache, CacheKeys.LicenseKeyEntry);
        }

        /// <summary>
        /// Updates the license status.
        /// </summary>
        /// <param name="licenseEntity">The license entity.</param>
        /// <param name="authorityUrl">The authority URL.</param>
        /// <returns></returns>
        public LicenseStatus UpdateLicenseStatus(LicenseEntity licenseEntity, string authorityUrl)
        {
            // A failed signature skips every other check, so InvalidCertificate is then the only
            // flag set.
            if (licenseEntity.LicenseStatus == LicenseStatus.InvalidCertificate)
            {
                logger.LogWarning(string.Format("{0} {1} {2} {3}", "License invalid. ", "License type: ", licenseEntity.LicenseType, "License certificate was not successfully validated by the public key. "));
            }
            else
            {
                // The expiry date is midnight at the start of that day. A licence dated 31/12/2030
                // is therefore already expired from 00:00 UTC on that day.
                if (licenseEntity.HardExpiryDate <= DateTime.UtcNow)
                {
                    licenseEntity.LicenseStatus |= LicenseStatus.InvalidExpiryDate;
                    logger.LogWarning(string.Format("{0} {1} {2} {3} {4}", "License invalid. ", "License type: ", licenseEntity.LicenseType, "License hard expiry date has passed. License expired on: ", licenseEntity.HardExpiryDate));
                }

                // The comparison ignores case because the stored URL was upper-cased. A wildcard
                // licence accepts any URL, including null.
                if (!licenseEntity.LicenseType.HasFlag(LicenseType.WildcardAuthorityUrl) && !string.Equals(licenseEntity.AuthorityURL, authorityUrl, StringComparison.CurrentCultureIgnoreCase))
                {
                    licenseEntity.LicenseStatus |= LicenseStatus.InvalidAuthorityUrl;
                    logger.LogWarning(string.Format("{0} {1} {2} {3}", "License invalid. ", "License type: ", licenseEntity.LicenseType, "Authority URL is invalid for this license type."));
                }

                // If the license does not contain unlimited users then the MaxUsers property will have value which needs to be contolled
                if (!licenseEntity.LicenseType.HasFlag(LicenseType.UnlimitedUsers))
                {
                    CheckUsersForLicense(licenseEntity);
                }

                // If the license does not contain unlimited clients then the MaxClients property will have value which needs to be contolled
                if (!licenseEntity.LicenseType.HasFlag(LicenseType.UnlimitedClients))
                {
                    CheckClientsForLicense(licenseEntity);
                }

                // Valid is set only when no failure flag was raised, so Valid never appears
                // together with an Invalid flag here.
                if (licenseEntity.LicenseStatus == 0)
                {
                    licenseEntity.LicenseStatus = LicenseStatus.Valid;
                }
            }

            return licenseEntity.LicenseStatus;
        }

        /// <summary>
        /// Checks the clients for license. Compares the clients in the database to the max clients on the license and updates the license status.
        /// </summary>
        /// <param name="licenseEntity">The license entity.</param>
        private async void CheckClientsForLicense(LicenseEntity licenseEntity)
        {
            // Counts all clients in the IdentityServer store and compares that count with
            // MaxClients.
            using (var uow = idsUowFactory.Create())
            {
                var clientCnt = await uow.ClientRepository.Count();

                if (licenseEntity.MaxClients.HasValue)
                {
                    // Fails only when the count is strictly greater than the limit, for example 6
                    // clients against a limit of 5. Exactly 5 still passes.
                    if (clientCnt > licenseEntity.MaxClients.Value)
                    {
                        licenseEntity.LicenseStatus |= LicenseStatus.InvalidClientsAmount;
                        logger.LogWarning(string.Format("{0} {1} {2} {3}", "License invalid. ", "License type: ", licenseEntity.LicenseType, string.Format("Invalid number of clients for this license. Maximum number of clients allowed are {0} and there are {1} clients in the database", licenseEntity.MaxClients, clientCnt)));
                        return;
                    }
                }

                // Clears a failure flag left over from an earlier evaluation of the same entity.
                if (licenseEntity.LicenseStatus.HasFlag(LicenseStatus.InvalidClientsAmount))
                {
                    licenseEntity.LicenseStatus &= ~LicenseStatus.InvalidClientsAmount;
                }

                logger.LogInformation(string.Format("{0} {1} {2} \n\n{3}\n\n",
                                      "License valid. ",
                                      "License type: ",
                                      licenseEntity.LicenseType,
                                      "Valid number of clients for this license. Maximum number of clients allowed are {0} and there are {1} clients in the database"),
                                      licenseEntity.MaxClients,
                                      clientCnt);
            }
        }

        /// <summary>
        /// Checks the users for license. Compares the users in the database to the max users on the license and updates the license status.
        /// </summary>
        /// <param name="licenseEntity">The license entity.</param>
        private void CheckUsersForLicense(LicenseEntity licenseEntity)
        {
            // Counts every user in the identity store.
            using (var uow = uowFactory.Create())
            {
                var usersCnt = uow.UserManager.Users.Count();

                if (licenseEntity.MaxUsers.HasValue)
                {
                    // Strictly greater fails, so 10 users against a limit of 10 is still valid.
                    if (usersCnt > licenseEntity.MaxUsers.Value)
                    {
                        licenseEntity.LicenseStatus |= LicenseStatus.InvalidUserAmount;
                        logger.LogWarning(string.Format("{0} {1} {2} {3}", "License invalid. ", "License type: ", licenseEntity.LicenseType, string.Format("Invalid number of users for this license. Maximum number of users allowed are {0} and there are {1} users in the database", licenseEntity.MaxUsers, usersCnt)));
                        return;
                    }
                }

                // Clears a stale user failure flag so that a re-evaluated entity can become valid
                // again.
                if (licenseEntity.LicenseStatus.HasFlag(LicenseStatus.InvalidUserAmount))
                {
                    licenseEntity.LicenseStatus &= ~LicenseStatus.InvalidUserAmount;
                }

                logger.LogInformation(string.Format("{0} {1} {2} \n\n{3}\n\n",
                                               "License valid. ",
                                               "License type: ",
                                               licenseEntity.LicenseType,
                                               "Valid number of users for this license. Maximum number of users allowed are {0} and there are {1} users in the database"),
                                               licenseEntity.MaxUsers,
                                               usersCnt);
            }
        }

        /// <summary>
        /// Determines whether [is within user quota].
        /// If the license has no maximum number of users then true will be returned regardless of how many users there are.
        /// Otherwise max users will be compared to the number of users and the return will match the correct 
        /// true or false condition.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is within user quota]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsWithinUserQuota()
        {
            // Only a bad signature blocks here. An expired licence or a wrong URL still allows
            // adding within the quota.
            var license = GetAndValidateLicense();

            if (license.LicenseStatus.HasFlag(LicenseStatus.InvalidCertificate))
                return false;

            int userCnt;
            using (var uow = uowFactory.Create())
                userCnt = uow.UserManager.Users.Count();

            // Uses >= because the question is whether one more user may be added. With a limit of
            // 10 and 10 existing users, the answer is false.
            if (license.MaxUsers.HasValue && userCnt >= license.MaxUsers.Value)
                return false;

            return true;
        }

        /// <summary>
        /// Determines whether [is within client quota].
        /// If the license has no maximum number of clients then true will be returned regardless of how many clients there are.
        /// Otherwise max clients will be compared to the number of clients and the return will match the correct 
        /// true or false condition.
        /// </summary>
        /// <returns>
        ///   <c>true</c> [is within client quota]; otherwise, <c>false</c>.
        /// </returns>
        public async Task<bool> IsWithinClientQuota()
        {
            // As with users, only InvalidCertificate blocks, and a null MaxClients means no limit.
            var licenseEntity = GetAndValidateLicense();

            if (licenseEntity.LicenseStatus.HasFlag(LicenseStatus.InvalidCertificate))
                return false;

            int clientCnt;
            using (var uow = this.idsUowFactory.Create())
                clientCnt = await uow.ClientRepository.Count();

            // With a limit of 5 and 5 existing clients, this returns false because a sixth would
            // exceed the limit.
            return !(licenseEntity.MaxClients.HasValue && (clientCnt >= licenseEntity.MaxClients.Value));
        }

        /// <summary>
        /// Gets and validates the license.
        /// </summary>
        /// <returns></returns>
        public LicenseEntity GetAndValidateLicense()
        {
            // The cached entity is shared and returned as is. Callers that modify it change the
            // cached copy.
            var licenseEntity = Caching<LicenseEntity>.CacheGet(cache, CacheKeys.LicenseKeyEntry);

            if (licenseEntity == null)
            {
                // Throws when the key is missing or malformed. In that case nothing is cached, so
                // the next call tries again.
                licenseEntity = VerifyLicenseSignature(licensingOptions.LicenseKey);

                licenseEntity.LicenseStatus = UpdateLicenseStatus(licenseEntity, licensingOptions.AuthorityUrl);

                Caching<LicenseEntity>.CacheSet(cache, CacheKeys.LicenseKeyEntry, licenseEntity);
            }

            if (licenseEntity.LicenseStatus == LicenseStatus.Valid)
            {
                logger.LogInformation(string.Format("{0} {1} {2}", "License valid. ", "License type: ", licenseEntity.LicenseType));
            }

            return licenseEntity;
        }
    }
}
