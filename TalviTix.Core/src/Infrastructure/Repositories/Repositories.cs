/*
 * Implements the five repositories over the backend's REST API. Each method builds a relative
 * path, prefixes it with the ApiUri setting through RepositoryBase.Url, sends it with
 * IHttpClientService, and passes the awaited response to Read, which yields Data or CustomError.
 * Methods that return plain ResponseBase carry no data, only the HTTP response and the error.
 * Query values go through Uri.EscapeDataString, which throws ArgumentNullException on null; that
 * is why optional values use ?? "".
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using TalviTix.Infrastructure.Interfaces.Repositories;
using TalviTix.Infrastructure.Interfaces.Services;
using TalviTix.Infrastructure.Models;
using TalviTix.Infrastructure.Models.Responses;

namespace TalviTix.Infrastructure.Repositories
{
    public class SecurityRepository : RepositoryBase, ISecurityRepository
    {
        public SecurityRepository(IHttpClientService httpClientService, IJsonService jsonService, IResourcesService resourcesService)
            : base(httpClientService, jsonService, resourcesService)
        {
        }

        /// <summary>
        /// Goes to the token endpoint through RequestPasswordTokenAsync rather than a REST path, so
        /// Url and ApiUri play no part in this call.
        /// </summary>
        public async Task<ResponseBase<Token>> GetToken(string email, string password)
        {
            return await Read<Token>(await HttpClientService.RequestPasswordTokenAsync(email, password));
        }
    }

    public class DriverRepository : RepositoryBase, IDriverRepository
    {
        public DriverRepository(IHttpClientService httpClientService, IJsonService jsonService, IResourcesService resourcesService)
            : base(httpClientService, jsonService, resourcesService)
        {
        }

        public async Task<ResponseBase<Driver>> GetDriverInfo(string driverId)
        {
            // Url adds no separator: with driverId d1 the address is ApiUri followed by
            // drivers/d1, so ApiUri must end with a slash.
            return await Read<Driver>(await HttpClientService.GetAsync(Url($"drivers/{driverId}"), true));
        }

        public async Task<ResponseBase<Driver>> CreateDriver(Driver driver, string clientId)
        {
            // Sent with hasToken false. clientId is escaped, so a null clientId throws before any
            // request is made.
            return await Read<Driver>(await HttpClientService.PostAsync(Url($"drivers?clientId={Uri.EscapeDataString(clientId)}"), driver, false));
        }

        public async Task<ResponseBase<Driver>> EditDriver(Driver driver, string driverId)
        {
            // Edits go by PUT, with a token, to the same path that GetDriverInfo reads.
            return await Read<Driver>(await HttpClientService.PutAsync(Url($"drivers/{driverId}"), driver, true));
        }

        public async Task<ResponseBase<string>> UploadDriverPicture(string driverId, byte[] picture)
        {
            // Wraps the raw bytes as the multipart part named file with the file name avatar.jpg,
            // whatever the picture's format; the answer is read as a JSON string, so Data is the
            // text the backend returns.
            return await Read<string>(await HttpClientService.PostMultiPartAsync(Url($"drivers/{driverId}/avatar"), new ByteArrayContent(picture), "avatar.jpg", "file", true));
        }

        public async Task<ResponseBase> RecoverPassword(string email)
        {
            // The body is an anonymous object with one Email field; the result has no Data, so
            // only the status and CustomError tell the outcome.
            return await Read(await HttpClientService.PostAsync(Url("drivers/recover-password"), new { Email = email }, false));
        }
    }

    public class ClientRepository : RepositoryBase, IClientRepository
    {
        public ClientRepository(IHttpClientService httpClientService, IJsonService jsonService, IResourcesService resourcesService)
            : base(httpClientService, jsonService, resourcesService)
        {
        }

        public async Task<ResponseBase<Setting>> GetSettings(string clientId)
        {
            // Sent with hasToken false, unlike the form and step calls below.
            return await Read<Setting>(await HttpClientService.GetAsync(Url($"clients/{clientId}/settings"), false));
        }

        public async Task<ResponseBase<Form>> GetFormByClientId(string clientId, string ticketId = null)
        {
            // A null ticketId becomes an empty query value, ending in form?ticketId=, instead of
            // making EscapeDataString throw.
            return await Read<Form>(await HttpClientService.GetAsync(Url($"clients/{clientId}/form?ticketId={Uri.EscapeDataString(ticketId ?? "")}"), true));
        }

        public async Task<ResponseBase<StepDetail>> GetStepDetail(string clientId, string stepId, string ticketId)
        {
            // stepId goes into the path as it is; ticketId is handled as in GetFormByClientId.
            return await Read<StepDetail>(await HttpClientService.GetAsync(Url($"clients/{clientId}/steps/{stepId}?ticketId={Uri.EscapeDataString(ticketId ?? "")}"), true));
        }
    }

    public class SettingsRepository : RepositoryBase, ISettingsRepository
    {
        public SettingsRepository(IHttpClientService httpClientService, IJsonService jsonService, IResourcesService resourcesService)
            : base(httpClientService, jsonService, resourcesService)
        {
        }

        public async Task<ResponseBase<List<CountryCode>>> GetCountryCodes()
        {
            // Both setting lists are read with hasToken false and come back as JSON arrays.
            return await Read<List<CountryCode>>(await HttpClientService.GetAsync(Url("settings/country-codes"), false));
        }

        public async Task<ResponseBase<List<State>>> GetLicenseState()
        {
            return await Read<List<State>>(await HttpClientService.GetAsync(Url("settings/states"), false));
        }
    }

    public class TicketsRepository : RepositoryBase, ITicketsRepository
    {
        public TicketsRepository(IHttpClientService httpClientService, IJsonService jsonService, IResourcesService resourcesService)
            : base(httpClientService, jsonService, resourcesService)
        {
        }

        public async Task<ResponseBase<Tickets>> GetDriverTickets(string driverId, string clientId, int page, string types, string status)
        {
            // driverId and clientId have no null fallback, so a null one throws here, while types
            // and status fall back to empty. Example: driverId d1, clientId c1, page 2, types null
            // and status Ready give driverId=d1&clientId=c1&page=2&types=&status=Ready.
            var query = $"driverId={Uri.EscapeDataString(driverId)}&clientId={Uri.EscapeDataString(clientId)}&page={page}" +
                        $"&types={Uri.EscapeDataString(types ?? "")}&status={Uri.EscapeDataString(status ?? "")}";
            return await Read<Tickets>(await HttpClientService.GetAsync(Url($"tickets?{query}"), true));
        }

        public async Task<ResponseBase> CreateTicket(string ticketId, string clientId, string driverId)
        {
            // The caller supplies the ticket's id; no Data comes back, so success shows only in
            // the HTTP status.
            return await Read(await HttpClientService.PostAsync(Url("tickets"), new { TicketId = ticketId, ClientId = clientId, DriverId = driverId }, true));
        }

        public async Task<ResponseBase> SaveStepControls(StepRequest stepRequest, string ticketId)
        {
            // ticketId goes in the path, while the step, driver and client ids travel inside
            // StepRequest.
            return await Read(await HttpClientService.PostAsync(Url($"tickets/{ticketId}/steps"), stepRequest, true));
        }

        public async Task<ResponseBase> Finish(string ticketId, string driverId)
        {
            return await Read(await HttpClientService.PostAsync(Url($"tickets/{ticketId}/finish"), new { DriverId = driverId }, true));
        }

        public async Task<ResponseBase> DeleteTicket(string ticketNumber)
        {
            // Deletion goes by ticket number, which is escaped, rather than by id.
            return await Read(await HttpClientService.DeleteAsync(Url($"tickets/number/{Uri.EscapeDataString(ticketNumber)}"), true));
        }

        public async Task<ResponseBase<TicketQr>> GetQrData(string ticketId)
        {
            return await Read<TicketQr>(await HttpClientService.GetAsync(Url($"tickets/{ticketId}/qr"), true));
        }

        public async Task<ResponseBase<List<Shipment>>> GetTextService(string ticketId, string value, string url, string facilityId)
        {
            var query = $"ticketId={Uri.EscapeDataString(ticketId ?? "")}&value={Uri.EscapeDataString(value ?? "")}&facilityId={Uri.EscapeDataString(facilityId ?? "")}";
            // Example: url textservice/shipments and value S1 give ApiUri followed by
            // textservice/shipments?ticketId=&value=S1&facilityId=.
            return await Read<List<Shipment>>(await HttpClientService.GetAsync(Url($"{url}?{query}"), true));
        }
    }
}
