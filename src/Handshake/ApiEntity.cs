/*
 * Defines the request and response shapes that are sent as JSON to the web APIs and read back from
 * them, all nested in ApiEntity so that ApiClient can import them with using static. It also holds
 * the constants those calls use: media types, relative service paths, status codes and the HTTP
 * method enum. The classes carry no logic; Json.NET maps their property names to JSON keys as
 * written.
 */
using System;
using System.Collections.Generic;

namespace GarmeBex.Handshake {
    /// <summary>
    /// Serves only as a container; the nested types are used directly through a using static
    /// import.
    /// </summary>
    public class ApiEntity {

        public class GetPIDData {
            public string applicationNo { get; set; }
            public string downloadKey { get; set; }
        }

        /// <summary>
        /// Data and NotificationData are typed object, so Json.NET fills them with JObject, JArray
        /// or primitive values, and they must be converted before use as typed models.
        /// </summary>
        public class ResponseEntity {
            public int Status { get; set; }

            public string Message { get; set; }

            public int ErrorCode { get; set; }

            public string ErrorMessage { get; set; }

            public object Data { get; set; }

            public Guid Id { get; set; }
            public string PartnerName { get; set; }
            public string PartnerMobile { get; set; }

            public int TotalCount { get; set; }
            public string Version { get; set; }

            public object NotificationData { get; set; }
        }

        /// <summary>
        /// Exposed as int properties with fixed values 0 and 1, the same type as the int Status
        /// field in ResponseEntity.
        /// </summary>
        public static class ResponseStatus {
            public static int Failure { get { return 0; } }

            public static int Success { get { return 1; } }
        }
        /// <summary>
        /// Value-type members such as ApplicationNo, validity and DownloadStatus default to 0 when
        /// the JSON key is absent, while DownloadedOn stays null.
        /// </summary>
        public class AppDetailRes {
            public Int64 ApplicationNo { get; set; }

            public string PassCode { get; set; }

            public string eKycId { get; set; }

            public string FullName { get; set; }

            public string Gender { get; set; }

            public string ResCode { get; set; }

            public string KycType { get; set; }

            public string Dob { get; set; }

            public string Email { get; set; }

            public string PhoneNumber { get; set; }

            public string Nationality { get; set; }

            public string PinCode { get; set; }

            public string City { get; set; }

            public string State { get; set; }

            public string CountryCode { get; set; }

            public string Address { get; set; }

            public string PanNo { get; set; }

            public string AadharNo { get; set; }

            public string Product { get; set; }

            public string ApplicantType { get; set; }

            public int validity { get; set; }

            public DateTime? DownloadedOn { get; set; }

            public int DownloadStatus { get; set; }

            /// <summary>
            /// Null when the JSON lacks the object, so callers must check it before reading
            /// organisation fields.
            /// </summary>
            public OrgDetails orgDetails { get; set; }

            public AllowToken allowToken { get; set; }

            public string Token { get; set; }

            public string ProcedureName { get; set; }
            public string ProcedureName2 { get; set; }
            public int eKYCMode { get; set; }
            public int certificateClass { get; set; }
            public string certificateType { get; set; }
        }
        public class OrgDetails {
            public string OrgName { get; set; }
            public string OrgGstNo { get; set; }
            public int? OrgTypeId { get; set; }
            public string OrgType { get; set; }
            public string OrgIecCode { get; set; }
            public string OrgBranchCode { get; set; }
            public string OrgPanNo { get; set; }
            public string OrgDepartment { get; set; }
            public string OrgCode { get; set; }
            public string OrgOfficeAddress { get; set; }
        }
        public class AllowToken {
            public long PID { get; set; }
            public string TokenSerialNo { get; set; }
            public bool IsAllow { get; set; }
        }
        /// <summary>
        /// Camel-case property names serialize unchanged, so the posted JSON keys are tokenModel,
        /// tokenManufacturer and tokenSerialNo.
        /// </summary>
        public class TokenVerifyRequestModel
        {
            public string tokenModel { get; set; }
            public string tokenManufacturer { get; set; }
            public string tokenSerialNo { get; set; }
        }

        public class TokenVerifyResponseModel
        {
            public bool isBlocked { get; set; }
            /// <summary>
            /// Typed object because a server body may carry any JSON value here;
            /// TokenValidationAsync sets a joined string when it builds the model from field
            /// errors.
            /// </summary>
            public object reason { get; set; }
        }

        /// <summary>
        /// Each list holds the server's messages for one request field; TokenValidationAsync reads
        /// only the first entry of each.
        /// </summary>
        public class Errors
        {
            public List<string> TokenModel { get; set; }
            public List<string> TokenSerialNo { get; set; }
            public List<string> TokenManufacturer { get; set; }
        }

        /// <summary>
        /// Follows the RFC 7807 problem-details layout, with errors holding per-field validation
        /// messages.
        /// </summary>
        public class TokenErrorResponseModel
        {
            public string title { get; set; }
            public int status { get; set; }
            public string detail { get; set; }
            public string instance { get; set; }
            public Errors errors { get; set; }
        }
        public class SaveCSRDetails {
            public long ApplicationNumber { get; set; }
            public string CSR { get; set; }
            public string Status { get; set; }
            public string PassCode { get; set; }
            public string IpAddress { get; set; }
            public string TokenDetail { get; set; }
            public string OSDetail { get; set; }
            public string JwtToken { get; set; }
        }
        public class PkcsCertificates {
            public string Pkcs10Certi { get; set; }
            public string Pkcs12Certi { get; set; }
            public string Pkcs12CertiBase64 { get; set; }
        }
        public class certificateDetails {
            public string cn { get; set; }
            public string certificate { get; set; }
        }
        public class csrGeneratedEntity {
            public string finalCSR { get; set; }
            public string cka_Labels { get; set; }
            /// <summary>
            /// Json.NET writes a byte array as a base64 string and reads one back the same way.
            /// </summary>
            public byte[] cka_ID { get; set; }
        }

        /// <summary>
        /// Media types passed as responseType. PostToApi uses the value both as the Accept
        /// header and as the content type of the request body.
        /// </summary>
        public static class ResponseType {
            public static string ApplicationJson { get { return "application/json"; } }

            public static string ApplicationXml { get { return "application/xml"; } }

            public static string ApplicationUrlEncoded { get { return "application/x-www-form-urlencoded"; } }

        }
        /// <summary>
        /// These paths have no leading slash, so they are resolved relative to the last segment of
        /// the base address in PostToApi.
        /// </summary>
        public static class ApiNames
        {
            public const string checkUtilityversion = "Application/CheckVersion";
            public const string getDscDatabyPID = "Application/GetSignedData";
            public const string saveCSRRequest = "Application/SaveCsrRequest";
        }
        /// <summary>
        /// PostToApi sends any value other than GET, POST or DELETE as PUT.
        /// </summary>
        public enum MethodType
        {
            /// <summary>
            /// GET sends no request body even when jsonData is given.
            /// </summary>
            GET,
            POST,
            PUT,
            DELETE,

        }
    }
}
