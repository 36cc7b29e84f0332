using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Allavo.Bacps.CbsMiddleware.Common;
using Allavo.Bacps.CbsMiddleware.Common.Dto;
using Allavo.Bacps.CbsMiddleware.Common.Interface.T24;

namespace Allavo.Bacps.CbsMiddleware.BankProcessor.TallatorCbsProvider
{
    /// <summary>
    /// Fills the template "{request kind}.txt" from the request and the settings, posts it to the
    /// CBS web service and reads the one-line reply into TResponse. Every failure, a CBS error
    /// reply, a refused connection, an HTTP error or a timeout, comes back as a response with
    /// CbsResponseBase.IsError set.
    /// </summary>
    public class TallatorRequestProcessor<TRequest, TResponse> : IT24RequestProcessor<TRequest, TResponse>
        where TResponse : new()
    {
        /// <summary>
        /// The reply fields that fill a response property of another name. The record id at the
        /// start of the reply always fills CbsTransactionNo.
        /// </summary>
        private static readonly Dictionary<string, string> ReplyFieldProperties = new Dictionary<string, string>
        {
            { "REMARKS", "CbsRemarks" },
            { "CC.NO", "OutwardCcNo" },
            { "WORKING.BALANCE", "AccountBalance" },
            { "SHORT.TITLE", "AccountHolderName" }
        };

        private readonly TallatorCbsIntegratorSettings _settings;
        private readonly T24RequestProcessor _requestProcessor;

        public TallatorRequestProcessor(TallatorCbsIntegratorSettings settings, T24RequestProcessor requestProcessor)
        {
            _settings = settings;
            _requestProcessor = requestProcessor;
        }

        public TResponse ProcessRequest(TRequest request)
        {
            string template = File.ReadAllText(Path.Combine(_settings.CbsInputStringTemplateDir, _requestProcessor + ".txt")).Trim();
            string inputString = Regex.Replace(template, @"\{(\w+)\}", placeholder => FormatValue(placeholder, request));

            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "UserId", _settings.CbsMiddlewareApiUserId },
                { "Password", _settings.CbsMiddlewareApiPassword },
                { "RefNo", _settings.CbsMiddlewareApiRefNo },
                { "MethodName", _settings.CbsMiddlewareApiMethodName },
                { "InputString", inputString }
            });
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(_settings.ApiRequestTimeout) })
                {
                    HttpResponseMessage httpResponse = client.PostAsync(_settings.WebServiceUrl, form).GetAwaiter().GetResult();
                    httpResponse.EnsureSuccessStatusCode();
                    return ReadReply(httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult().Trim());
                }
            }
            catch (HttpRequestException ex)
            {
                return ErrorResponse("HTTP", ex.Message);
            }
            catch (TaskCanceledException)
            {
                return ErrorResponse("TIMEOUT", string.Format("No CBS reply within {0} ms", _settings.ApiRequestTimeout));
            }
        }

        /// <summary>
        /// A request property of the placeholder's name wins over a setting of that name. Dates
        /// go as yyyyMMdd, numbers in the invariant culture and enums by name. A name that
        /// neither holds is left in place.
        /// </summary>
        private string FormatValue(Match placeholder, TRequest request)
        {
            string name = placeholder.Groups[1].Value;
            object source = request;
            var property = typeof(TRequest).GetProperty(name);
            if (property == null)
            {
                source = _settings;
                property = typeof(TallatorCbsIntegratorSettings).GetProperty(name);
            }
            if (property == null)
            {
                return placeholder.Value;
            }
            object value = property.GetValue(source);
            return value is DateTime
                ? ((DateTime)value).ToString("yyyyMMdd", CultureInfo.InvariantCulture)
                : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads "RECORDID/REF/1,FIELD=VALUE,..." on success and "RECORDID/REF/-1,CODE=MESSAGE"
        /// on failure.
        /// </summary>
        private TResponse ReadReply(string reply)
        {
            string[] parts = reply.Split(new[] { ',' }, 2);
            string[] header = parts[0].Split('/');
            if (header.Length != 3)
            {
                return ErrorResponse("REPLY", "Unreadable CBS reply: " + reply);
            }
            if (header[2] != "1")
            {
                string[] error = (parts.Length > 1 ? parts[1] : "").Split(new[] { '=' }, 2);
                return ErrorResponse(error[0], error.Length > 1 ? error[1] : reply);
            }

            var response = new TResponse();
            SetProperty(response, "CbsResponseBase", new CbsResponseBase());
            SetProperty(response, "CbsTransactionNo", header[0]);
            foreach (string field in parts.Length > 1 ? parts[1].Split(',') : new string[0])
            {
                string[] pair = field.Split(new[] { '=' }, 2);
                string propertyName;
                if (pair.Length == 2 && ReplyFieldProperties.TryGetValue(pair[0], out propertyName))
                {
                    SetProperty(response, propertyName, pair[1]);
                }
            }
            return response;
        }

        private static TResponse ErrorResponse(string errorCode, string errorMessage)
        {
            var response = new TResponse();
            SetProperty(response, "CbsResponseBase", new CbsResponseBase { IsError = true, ErrorCode = errorCode, ErrorMessage = errorMessage });
            return response;
        }

        private static void SetProperty(TResponse response, string propertyName, object value)
        {
            var property = typeof(TResponse).GetProperty(propertyName);
            if (property != null)
            {
                property.SetValue(response, value);
            }
        }
    }
}
