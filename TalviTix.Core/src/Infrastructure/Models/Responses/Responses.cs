/*
 * Holds the shapes that Newtonsoft.Json reads the backend's answers into, plus ResponseBase, which
 * wraps each answer together with its HTTP response. RepositoryBase fills Data on a success status
 * and CustomError on a failure it can read, so Data stays default whenever HttpResponse failed.
 * Settings give the theme and the client. A Form lists its steps, and each StepDetail nests
 * sections of controls with their choices. Tickets is one page of a table whose rows are lists of
 * cells.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace TalviTix.Infrastructure.Models.Responses
{
    /// <summary>
    /// A backend answer: the HTTP response, and the error the backend described when it failed.
    /// </summary>
    public class ResponseBase
    {
        public HttpResponseMessage HttpResponse { get; set; }
        /// <summary>
        /// Null on success, on any failure other than 500, and on a 500 whose body is not readable
        /// JSON; see RepositoryBase.ReadError.
        /// </summary>
        public CustomError CustomError { get; set; }
    }

    public class ResponseBase<T> : ResponseBase
    {
        /// <summary>
        /// Set only on a success status; an empty body leaves it default(T), which is null for a
        /// class or list.
        /// </summary>
        public T Data { get; set; }
    }

    public class CustomError
    {
        public string Message { get; set; }
    }

    public class Token
    {
        /// <summary>
        /// The underscored names match the OAuth token fields access_token, refresh_token and
        /// expires_in, the last being a lifetime in seconds; Newtonsoft matches names without
        /// regard to case, so Refresh_Token still binds.
        /// </summary>
        public string Access_token { get; set; }
        public string Refresh_Token { get; set; }
        public int Expires_in { get; set; }
        public string DriverId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
    }

    public class Setting
    {
        public Theme Theme { get; set; }
        public Client Client { get; set; }
    }

    public class Theme
    {
        public string PrimaryColor { get; set; }
        public string SecondaryColor { get; set; }
        public string LinkColor { get; set; }
        public string SuccessColor { get; set; }
        public string WarningColor { get; set; }
        public string DarkColor { get; set; }
        public string AccentColor { get; set; }
        public string BorderColor { get; set; }
    }

    public class Client
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string LogoUrl { get; set; }
    }

    public class Form
    {
        public string TicketId { get; set; }
        public List<Step> Steps { get; set; }
    }

    public class Step
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public bool FinalStep { get; set; }
    }

    public class StepDetail
    {
        public string Id { get; set; }
        public string Label { get; set; }
        /// <summary>
        /// Kept as text rather than the TicketStatus enum, so any value the backend sends still
        /// reads without a conversion error.
        /// </summary>
        public string TicketStatus { get; set; }
        public List<Section> Sections { get; set; }
    }

    public class Section
    {
        public string Key { get; set; }
        public string Label { get; set; }
        public List<Control> Controls { get; set; }
    }

    public class Control
    {
        public string Key { get; set; }
        public string Label { get; set; }
        public string Type { get; set; }
        public string Mobile { get; set; }
        public string Placeholder { get; set; }
        public string InvalidValueMessage { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// Min, Max and Single stay null when the backend sends no value for them.
        /// </summary>
        public int? Min { get; set; }
        public int? Max { get; set; }
        public bool Required { get; set; }
        public bool? Single { get; set; }
        public bool blnLiveLoad { get; set; }
        public string CurrentValue { get; set; }
        /// <summary>
        /// Starts as an empty list, so a control sent without choices can still be enumerated; an
        /// explicit JSON null for data would still set it to null.
        /// </summary>
        public List<Data> Data { get; set; } = new List<Data>();
    }

    public class Data
    {
        public string Value { get; set; }
        public string Label { get; set; }
        public string ImageUrl { get; set; }
        public string SelectedImageUrl { get; set; }
    }

    /// <summary>
    /// A page of the driver's tickets: the column headers, a row of cells per ticket, the pager.
    /// </summary>
    public class Tickets
    {
        /// <summary>
        /// Head's cells give each column a Key and a Label; a Row's cells carry a Key as well, so a
        /// value can be found by column key rather than by position.
        /// </summary>
        public List<Cell> Head { get; set; }
        public List<Row> Body { get; set; }
        public Pager Pager { get; set; }
    }

    public class Row
    {
        public List<Cell> Cells { get; set; }
    }

    public class Cell
    {
        public string Key { get; set; }
        public string Label { get; set; }
    }

    public class Pager
    {
        public int PageIndex { get; set; }
        public int PageCount { get; set; }
    }

    public class TicketQr
    {
        public string QrCode { get; set; }
        public string PrimaryDescription { get; set; }
        public string SecondaryDescription { get; set; }
        public string TicketNumber { get; set; }
    }

    public class Attachment
    {
        public string Id { get; set; }
        public string AttachmentName { get; set; }
        public string Url { get; set; }
    }

    public class CountryCode
    {
        public string Code { get; set; }
        public string DialCode { get; set; }
        public string Name { get; set; }
    }

    public class State
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class Shipment
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string Message { get; set; }
    }
}
