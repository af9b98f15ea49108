/*
 * Declares the five backend repositories the app talks through. Each method returns a task of
 * ResponseBase, whose Data holds the parsed body when the call succeeds and whose CustomError
 * holds the backend's message when it can be read. The implementations in Repositories build a URL
 * per call and hand the HTTP answer to RepositoryBase for reading.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TalviTix.Infrastructure.Models;
using TalviTix.Infrastructure.Models.Responses;

namespace TalviTix.Infrastructure.Interfaces.Repositories
{
    public interface ISecurityRepository
    {
        Task<ResponseBase<Token>> GetToken(string email, string password);
    }

    public interface IDriverRepository
    {
        Task<ResponseBase<Driver>> GetDriverInfo(string driverId);
        Task<ResponseBase<Driver>> CreateDriver(Driver driver, string clientId);
        Task<ResponseBase<Driver>> EditDriver(Driver driver, string driverId);
        Task<ResponseBase<string>> UploadDriverPicture(string driverId, byte[] picture);
        Task<ResponseBase> RecoverPassword(string email);
    }

    public interface IClientRepository
    {
        Task<ResponseBase<Setting>> GetSettings(string clientId);
        /// <summary>
        /// ticketId may be left null; the implementation then sends it as an empty query value.
        /// </summary>
        Task<ResponseBase<Form>> GetFormByClientId(string clientId, string ticketId = null);
        Task<ResponseBase<StepDetail>> GetStepDetail(string clientId, string stepId, string ticketId);
    }

    public interface ISettingsRepository
    {
        Task<ResponseBase<List<CountryCode>>> GetCountryCodes();
        Task<ResponseBase<List<State>>> GetLicenseState();
    }

    public interface ITicketsRepository
    {
        /// <summary>
        /// types and status are passed on as query text, and null becomes an empty value; page goes
        /// in as a plain number.
        /// </summary>
        Task<ResponseBase<Tickets>> GetDriverTickets(string driverId, string clientId, int page, string types, string status);
        Task<ResponseBase> CreateTicket(string ticketId, string clientId, string driverId);
        Task<ResponseBase> SaveStepControls(StepRequest stepRequest, string ticketId);
        Task<ResponseBase> Finish(string ticketId, string driverId);
        Task<ResponseBase> DeleteTicket(string ticketNumber);
        Task<ResponseBase<TicketQr>> GetQrData(string ticketId);
        /// <summary>
        /// In the implementation, url is a relative path appended to the ApiUri setting before the
        /// query, not a full address.
        /// </summary>
        Task<ResponseBase<List<Shipment>>> GetTextService(string ticketId, string value, string url, string facilityId);
    }
}
