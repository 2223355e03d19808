/*
 * Builds the list of clients for export by reading generic clients, SAML service providers and
 * WS-Federation relying parties from one unit of work and merging them per client. GetClients
 * picks between a lookup by the given client ids and a full read. Both paths then pass their three
 * result sets to ToImportExportClients. That method leaves out the admin UI client and adds
 * protocol-specific data by matching each client's ClientId against the service provider EntityId
 * or the relying party Realm.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Duende.IdentityServer.Extensions;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Export
{
    public class ClientExportService : IClientExportService
    {
        private readonly IUnitOfWorkFactory uowFactory;
        private readonly IExportClientMapper exportClientMapper;
        private readonly IAdminUIConfiguration adminUiConfiguration;

        public ClientExportService(IUnitOfWorkFactory uowFactory,
            IExportClientMapper exportClientMapper, 
            IAdminUIConfiguration adminUiConfiguration)
        {
            ArgumentNullException.ThrowIfNull(adminUiConfiguration);
            ArgumentNullException.ThrowIfNull(uowFactory);
            ArgumentNullException.ThrowIfNull(exportClientMapper);

            this.uowFactory = uowFactory;
            this.exportClientMapper = exportClientMapper;
            this.adminUiConfiguration = adminUiConfiguration;
        }

        /// <summary>
        /// A null or empty id list means "export everything", so callers get every client except
        /// the admin UI one rather than an empty result.
        /// </summary>
        public Task<IEnumerable<ImportExportClient>> GetClients(IEnumerable<string> clientIds)
        {
            if (!clientIds.IsNullOrEmpty())
            {
                return GetSpecifiedClients(clientIds);
            }
            else
            {
                return GetAllClients();
            }
        }

        private async Task<IEnumerable<ImportExportClient>> GetSpecifiedClients(IEnumerable<string> clientIds)
        {
            // All three queries share this unit of work, which is disposed when the method
            // returns, after the merged list has been built.
            using var uow = uowFactory.Create();
            
            var clients = await uow.ClientRepository.GetClientsByIds(clientIds);
            // The same client ids are passed here because a SAML service provider's EntityId and a
            // WS-Fed relying party's Realm are matched against ClientId during the merge.
            var serviceProviders = await uow.ServiceProviderRepository.GetClientsById(clientIds);
            var relyingParties = await uow.RelyingPartyRepository.GetClientsById(clientIds);

            return this.ToImportExportClients(clients, serviceProviders, relyingParties);
        }

        private async Task<IEnumerable<ImportExportClient>> GetAllClients()
        {
            using var uow = uowFactory.Create();
            

            var clients = await uow.ClientRepository.GetAll();
            var serviceProviders = await uow.ServiceProviderRepository.GetAllIncludeAllCollections();
            var relyingParties = await uow.RelyingPartyRepository.GetAll();

            return this.ToImportExportClients(clients, serviceProviders, relyingParties);
        }

        private IEnumerable<ImportExportClient> ToImportExportClients(IEnumerable<Entities.Services.Client> clients, IEnumerable<Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities.ServiceProvider> serviceProviders, IEnumerable<Cydetra.WsFederation.EntityFramework.Entities.RelyingParty> relyingParties)
        {
            // The result is built into a List before returning, so enumerating it later does not
            // touch the disposed unit of work.
            List<ImportExportClient> exportClients = new List<ImportExportClient>();

            foreach (var client in clients)
            {
                //we dont want to export the AdminUI client
                if (client.ClientId != adminUiConfiguration.AdminUIClientId)
                {
                    var exportClient = new ImportExportClient();

                    // Base client fields are always mapped first; the SAML or WS-Fed mapping below
                    // then adds to the same exportClient.
                    exportClientMapper.MapClient(client, exportClient);

                    if (client.ClientType == GenericClientType.Saml)
                    {
                        // The first provider whose EntityId equals the ClientId is used; if there
                        // is none, the client is still exported with only its base fields.
                        var serviceProvider = serviceProviders.FirstOrDefault(sp => sp.EntityId == client.ClientId);
                        if (serviceProvider is not null)
                        {
                            exportClientMapper.MapServiceProvider(serviceProvider, exportClient);
                        }
                    }

                    if (client.ClientType == GenericClientType.WsFed)
                    {
                        // Same rule for WS-Fed: the first relying party whose Realm equals
                        // ClientId is used, and a missing one is skipped without error.
                        var relyingParty = relyingParties.FirstOrDefault(sp => sp.Realm == client.ClientId);
                        if (relyingParty is not null)
                        {
                            exportClientMapper.MapRelyingParty(relyingParty, exportClient);
                        }
                    }

                    exportClients.Add(exportClient);
                }
            }

            return exportClients;
        }
    }
}
