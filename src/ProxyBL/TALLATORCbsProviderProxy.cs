/*
 * Moves each item, keyed by its caller trace id, through a chain of CBS requests and records each
 * outcome on a per-trace-id transaction profile. Every state-changing method follows the same
 * steps. It loads the profile, checks its Status and gets a processor for one T24RequestProcessor
 * kind from the provider's factory. It then sends the request, writes the returned CBS number or
 * the error onto the profile, adds a transaction event and calls SaveChanges, and only then throws
 * if the CBS reported an error. The Status checks set the call order: outward fund transfer, then
 * authorization or delete, then collection, then collection authorization; inward fund transfer,
 * then inward authorization. Settings are read once into a static config and copied into each
 * instance's provider, and QueryBalance touches no profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Allavo.Bacps.CbsMiddleware.BankProcessor.TallatorCbsProvider;
using Allavo.Bacps.CbsMiddleware.BankProcessor.TallatorCbsProvider.Request;
using Allavo.Bacps.CbsMiddleware.BankProcessor.TallatorCbsProvider.Response;
using Allavo.Bacps.CbsMiddleware.BankProcessor.TallatorCbsProvider.Type;
using Allavo.Bacps.CbsMiddleware.CbsProviderProxy.DAL.T24;
using Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Enumeration;
using Allavo.Bacps.CbsMiddleware.CbsProviderProxy.ProxyException;
using Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Repository;
using Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Types.TALLATOR;
using Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Util;
using Allavo.Bacps.CbsMiddleware.Common;
using Allavo.Bacps.CbsMiddleware.Common.Dto.Request.T24;
using Allavo.Bacps.CbsMiddleware.Common.Dto.Response.T24;
using CLUtils.Extensions;
using Allavo.Bacps.CbsMiddleware.CbsSystemIntegratorFactory;

namespace Allavo.Bacps.CbsMiddleware.CbsProviderProxy.ProxyBL {
    /// <summary>
    /// Each instance holds its own provider built from the shared static config. Profile changes
    /// are made through RepoStore's repository and handed to SaveChanges, so one instance carries
    /// the state of the request it is serving until it saves or calls DropStore.
    /// </summary>
    public class TALLATORCbsProviderProxy : ProviderProxyBase {
        #region Config keys

        /// <summary>
        /// These are the names of the settings that LoadCbsConfigParam reads through ProxySettings.
        /// The stored values, not these names, configure the provider, so renaming a constant
        /// changes which setting is looked up.
        /// </summary>
        private const string CbsWebServiceUrlKey = "CbsWebServiceApiUrl";

        private const string CbsInputterUserIdKey = "TallatorCbsInputterUserId";

        private const string CbsInputterPasswordKey = "TallatorCbsInputterPassword";

        private const string CbsAuthorizerUserIdKey = "CbsAuthorizerUserId";

        private const string CbsAuthorizerPasswordKey = "CbsAuthorizerPassword";

        private const string CbsApiMiddlewareUserIdKey = "CbsApiMiddleUserId";

        private const string CbsApiMiddlewarePasswordKey = "CbsApiMiddlewarePassword";

        private const string CbsApiMiddlewareCommonRefKey = "CbsApiMiddlewareFixedRefKey";

        private const string CbsApiMiddlewareCommonMethodNameKey = "CbsApiMiddlewareFixedMethodName";

        private const string CbsInputStringTemplateDirKey = "T24CbsInputStringTemplateDir";

        /// <summary>
        /// This setting is read as an int, unlike the string settings around it, and is passed on
        /// unchanged as the provider's ApiRequestTimeout.
        /// </summary>
        public const string CbsApiRequestTimeOutKey = "CbsApiMiddlewareTimeout";

        /// <summary>
        /// The setting under this name holds a comma-separated list that T24AccountPrefix splits
        /// for QueryBalance.
        /// </summary>
        private const string T24CommaSeparatedCbsAccountPrefixKey = "T24CommaSeparatedCbsAccountPrefix";

        /// <summary>
        /// This setting is read as a bool. When it is true, QueryBalance looks a 13-character
        /// account up in the account-mapper store instead of trying every configured prefix.
        /// </summary>
        private const string ShouldUseAccountMapperDbKey = "ShouldUseAccountMapperDb";

        #endregion

        #region Config

        /// <summary>
        /// Built once per instance in the constructor. Each request method asks its Factory for a
        /// processor keyed by a T24RequestProcessor value and typed by request and response, so the
        /// generic arguments must match what that processor kind handles.
        /// </summary>
        private readonly Common.Interface.T24.IT24CbsProvider<TallatorCbsIntegratorSettings> _tallatorT24CbsProvider;

        /// <summary>
        /// Shared by all instances and filled once by LoadCbsConfigParam. Settings changed in the
        /// store afterwards are not seen until the type is loaded again in a new application
        /// domain.
        /// </summary>
        private static TallatorT24CbsProxyConfig _tallatorT24CbsProxyConfig;


        /// <summary>
        /// Splits the configured list on commas on every read and returns a new list each time.
        /// Entries are not trimmed, so "P1, P2" yields "P1" and " P2". An empty setting yields one
        /// empty prefix, so the account is tried unchanged, and a null setting makes the getter
        /// throw.
        /// </summary>
        public List<string> T24AccountPrefix
        {
            get
            {
                return _tallatorT24CbsProxyConfig.CommaSeparatedAccountIdPrefix.Split(',').ToList();
            }
        }


        #endregion

        #region Constructor

        /// <summary>
        /// Runs once, before the first instance or static member is used. If loading a setting
        /// throws here, the type fails to initialise and every later use of it throws
        /// TypeInitializationException.
        /// </summary>
        static TALLATORCbsProviderProxy() {
            LoadCbsConfigParam();
        }

        /// <summary>
        /// Copies the static config into a new settings object and lets IntegratorFactory build the
        /// communicator. The language guarantees the static constructor has filled the config
        /// before this runs.
        /// </summary>
        public TALLATORCbsProviderProxy() {
            _tallatorT24CbsProvider =
                IntegratorFactory.CreateCbsCommunicator(new TallatorCbsIntegratorSettings {
                    WebServiceUrl = _tallatorT24CbsProxyConfig.CbsWebServiceUrl,
                    CbsInputStringTemplateDir = _tallatorT24CbsProxyConfig.CbsInputStringTemplateDir,
                    CbsMiddlewareApiMethodName = _tallatorT24CbsProxyConfig.CbsApiMethod,
                    CbsMiddlewareApiPassword=_tallatorT24CbsProxyConfig.CbsApiMiddlewarePassword,
                    CbsMiddlewareApiRefNo=_tallatorT24CbsProxyConfig.CbsApiRefno,
                    CbsMiddlewareApiUserId=_tallatorT24CbsProxyConfig.CbsApiMiddlewareUserId,
                    ApiRequestTimeout = _tallatorT24CbsProxyConfig.ApiRequestTimeout,
                    CbsInputterUserid =_tallatorT24CbsProxyConfig.InputterUserId,
                    CbsInputterPassword =_tallatorT24CbsProxyConfig.InputterPassword,
                    CbsAuthorizerUserId =_tallatorT24CbsProxyConfig.AuthorizerUserId,
                    CbsdAuthorizerPassword =_tallatorT24CbsProxyConfig.AuthorizerPassword
                });
        }

        #endregion

        /// <summary>
        /// Creates the outward fund transfer in the CBS once per trace id and returns its number. A
        /// repeat call after a success returns the stored number without contacting the CBS, while
        /// a call after a failed attempt sends the request again.
        /// </summary>
        public TallatorCbsFtResponse SendOutwardFundTransferRequest(TallatorCbsFtRequest cbsFtRequest) {
            var result = new TallatorCbsFtResponse();
            // GetOrCreateNew means the first call for a trace id gets a profile that has no
            // CbsFtTxNo yet, so the check below lets it go ahead.
            T24CbsTraceIdWiseTransactionProfile t24TransactionProfile = RepoStore.T24TransactionProfileRepository.GetOrCreateNew(cbsFtRequest.CallerTraceIdId);

            // OutwardFt marks an attempt that was made but did not pass, so it is excluded here.
            // For example, a failed first call leaves Status OutwardFt with no number and the
            // retry proceeds. A call that passed leaves OutwardFtPassed with a number, and the
            // next call stops here.
            bool isAlreadyProcessed = t24TransactionProfile.Status != (int)TALLATORCbsProviderProxyEntityStatus.OutwardFt &&
                                      !t24TransactionProfile.CbsFtTxNo.IsNullOrEmtpy();

            // Only CbsFtNo is filled on this path; CbsRemarks stays unset because this path does
            // not read any remarks back from the profile.
            if (isAlreadyProcessed)
            {
                result.CbsFtNo = t24TransactionProfile.CbsFtTxNo;
                return result;
            }

            var cbsProcessor =
                _tallatorT24CbsProvider.Factory.GetT24RequestProcessor<CbsFtRequestParam, CbsApiResult>(
                    T24RequestProcessor.OutwardFundTransferRequest);

            // IssueDate falls back to the current time when the caller gives none, and any
            // clearing session other than Regular is sent as Hoc. MapToProcessorCurrency throws
            // for an unsupported currency while these fields are built, before the CBS is
            // contacted.
            var cbsFtRequestParam = new CbsFtRequestParam
            {
                CreditAccountNo = cbsFtRequest.CreditAccount,
                DebitAccountNo = cbsFtRequest.DebitAccount,
                InstrumentRoutingNumber = cbsFtRequest.InstrumentRoutingNumber,
                ChequeSequence = cbsFtRequest.ChequeNo,
                IssueDate = cbsFtRequest.IssueDate ?? DateTime.Now,
                CpsTraceId = cbsFtRequest.CallerTraceIdId,
                PaymentDetails = cbsFtRequest.IssuingOrPresentingBankName,
                IsChargeApplicable = cbsFtRequest.IsChargeApplicable,
                Amount = cbsFtRequest.Amount,
                CbsClearingType = (cbsFtRequest.ClearingSession == ClearingSession.Regular)
                    ? CbsClearingType.Regular
                    : CbsClearingType.Hoc,
                CbsCurrencyName = MapToProcessorCurrency(cbsFtRequest.CurrencyName),
                CbsCurrencyType = cbsFtRequest.IsForeginCurrencyItem ? CbsCurrencyType.Foreign : CbsCurrencyType.Local,
                ChargeAmount = cbsFtRequest.ChargeAmount,
                InternalBranchCode = cbsFtRequest.InternalBranchCode,
                SettlementDate = cbsFtRequest.SettlementDateTime,
                TranCode=cbsFtRequest.AccountTransactionCode,
            };

            // The CBS call happens before anything is saved. If any later step fails, the
            // transaction may already exist in the CBS while the profile does not show it.
            CbsApiResult cbsFtResponse = cbsProcessor.ProcessRequest(cbsFtRequestParam);

            // Status is set to OutwardFt first and only raised to OutwardFtPassed on success, so a
            // failed attempt stays retryable under the check at the top.
            t24TransactionProfile.LastProcessDate = DateTime.Now;
            t24TransactionProfile.Status = (int)TALLATORCbsProviderProxyEntityStatus.OutwardFt;

            // Clearing the error fields on success stops a profile that failed earlier from
            // keeping a stale error after a later success.
            if (!cbsFtResponse.CbsResponseBase.IsError) {
                t24TransactionProfile.CbsFtTxNo = cbsFtResponse.CbsTransactionNo;
                t24TransactionProfile.Status = (int)TALLATORCbsProviderProxyEntityStatus.OutwardFtPassed;
                result.CbsFtNo = cbsFtResponse.CbsTransactionNo;
                result.CbsRemarks = cbsFtResponse.CbsRemarks;
                t24TransactionProfile.LastErrorCode = null;
                t24TransactionProfile.LastErrorMessage = null;
            }
            else {
                // The stored message is cut to 100 characters. The full message still travels in
                // the exception thrown after saving.
                t24TransactionProfile.LastErrorCode = cbsFtResponse.CbsResponseBase.ErrorCode;
                t24TransactionProfile.LastErrorMessage =
                    cbsFtResponse.CbsResponseBase.ErrorMessage.Truncate(100);
            }
            // The event is added for both outcomes, with whatever transaction number the response
            // carries, so failed attempts are recorded too.
            AddCbsTransactionEvent(cbsFtResponse.CbsResponseBase, cbsFtRequest.CallerTraceIdId, T24CbsRequestType.OutwardFtRequest, cbsFtResponse.CbsTransactionNo);

            try {
                // Saving comes before the error check so that a failed attempt's status and error
                // are kept even though the method then throws.
                SaveChanges();

                if (cbsFtResponse.CbsResponseBase.IsError)
                {
                    throw new CbsProxyProcessRequestException(cbsFtResponse.CbsResponseBase.ErrorMessage);
                }
            }
            catch (Exception e) {
                // DropStore is called whether the CBS reported an error or the save itself failed,
                // before the exception leaves the method.
                DropStore();
                // A CbsProxyProcessRequestException, including the one thrown just above, is
                // rethrown as is. Any other exception, such as a save failure, is replaced by one
                // whose message warns that the CBS transaction may already have gone through. Only
                // that message is passed, not the original exception.
                throw e as CbsProxyProcessRequestException ?? new CbsProxyProcessRequestException("Error Occured while executing transaction in CL CBS Middleware. Cbs Transaction might be executed successfully");
            }
            return result;
        }

        /// <summary>
        /// Sends an edit for an outward fund transfer that already has a CBS number and is not yet
        /// authorized, passing that number to the CBS. On success the profile takes the number
        /// returned by the edit in place of the old one.
        /// </summary>
        public TallatorCbsFtResponse SendOutwardFundTransferEditRequest(TallatorCbsFtRequest cbsFtRequest) {
            var result = new TallatorCbsFtResponse();
            T24CbsTraceIdWiseTransactionProfile t24TransactionProfile = RepoStore.T24TransactionProfileRepository.GetOrCreateNew(cbsFtRequest.CallerTraceIdId);

            // Without a stored number there is nothing to edit, so the method returns a remark and
            // no CbsFtNo, without throwing.
            if (t24TransactionProfile.CbsFtTxNo.IsNullOrEmtpy())
            {
                result.CbsRemarks = "No previous CBS transactions found for the Item.";
                return result;
            }

            // An item counts as authorized when it has both a fund transfer number and an
            // authorization number and its status is not OutwardFt. Such an item is left
            // unchanged, and its existing number is returned with a remark.
            if (t24TransactionProfile.Status != (int)TALLATORCbsProviderProxyEntityStatus.OutwardFt &&
                !t24TransactionProfile.CbsFtTxNo.IsNullOrEmtpy() && !t24TransactionProfile.CbsAuthorizationTxNo.IsNullOrEmtpy()) {
                result.CbsRemarks = "Authorized Item can't be editted.";
                result.CbsFtNo = t24TransactionProfile.CbsFtTxNo;
                return result;
            }

            var cbsProcessor =
                _tallatorT24CbsProvider.Factory.GetT24RequestProcessor<CbsFtRequestParam, CbsApiResult>(T24RequestProcessor.OutwardFtEditRequest);

            // Same fields as the create request, plus CbsTransactionNumber taken from the profile.
            var cbsFtRequestParam = new CbsFtRequestParam{
                CbsTransactionNumber = t24TransactionProfile.CbsFtTxNo,
                CreditAccountNo = cbsFtRequest.CreditAccount,
                DebitAccountNo = cbsFtRequest.DebitAccount,
                InstrumentRoutingNumber = cbsFtRequest.InstrumentRoutingNumber,
                ChequeSequence = cbsFtRequest.ChequeNo,
                IssueDate = cbsFtRequest.IssueDate ?? DateTime.Now,
                CpsTraceId = cbsFtRequest.CallerTraceIdId,
                PaymentDetails = cbsFtRequest.IssuingOrPresentingBankName,
                IsChargeApplicable = cbsFtRequest.IsChargeApplicable,
                Amount = cbsFtRequest.Amount,
                CbsClearingType = (cbsFtRequest.ClearingSession == ClearingSession.Regular)
                    ? CbsClearingType.Regular
                    : CbsClearingType.Hoc,
                CbsCurrencyName = MapToProcessorCurrency(cbsFtRequest.CurrencyName),
                CbsCurrencyType = cbsFtRequest.IsForeginCurrencyItem ? CbsCurrencyType.Foreign : CbsCurrencyType.Local,
                ChargeAmount = cbsFtRequest.ChargeAmount,
                InternalBranchCode = cbsFtRequest.InternalBranchCode,
                SettlementDate = cbsFtRequest.SettlementDateTime,
                TranCode = cbsFtRequest.AccountTransactionCode,
            };

            CbsApiResult cbsFtResponse = cbsProcessor.ProcessRequest(cbsFtRequestParam);

            t24TransactionProfile.LastProcessDate = DateTime.Now;
            // As with the create request, a failed edit leaves Status at OutwardFt. The stored
            // CbsFtTxNo is kept, so a later edit still has a number to send. A later create call,
            // however, sends a new transfer because OutwardFt is excluded from its
            // already-processed check.
            t24TransactionProfile.Status = (int)TALLATORCbsProviderProxyEntityStatus.OutwardFt;

            if (!cbsFtResponse.CbsResponseBase.IsError) {
                t24TransactionProfile.CbsFtTxNo = cbsFtResponse.CbsTransactionNo;
                t24TransactionProfile.Status = (int)TALLATORCbsProviderProxyEntityStatus.OutwardFtPassed;
                result.CbsFtNo = cbsFtResponse.CbsTransactionNo;
                result.CbsRemarks = cbsFtResponse.CbsRemarks;
                t24TransactionProfile.LastErrorCode = null;
                t24TransactionProfile.LastErrorMessage = null;
            }
            else
            {
                t24TransactionProfile.LastErrorCode = cbsFtResponse.CbsResponseBase.ErrorCode;
                t24TransactionProfile.LastErrorMessage =
                    cbsFtResponse.CbsResponseBase.ErrorMessage.Truncate(100);
            }
            // Logged as OutwardFtEditRequest, which separates edits from creates in the event
            // history.
            AddCbsTransactionEvent(cbsFtResponse.CbsResponseBase, cbsFtRequest.CallerTraceIdId, T24CbsRequestType.OutwardFtEditRequest, cbsFtResponse.CbsTransactionNo);

            try
            {
                SaveChanges();

                if (cbsFtResponse.CbsResponseBase.IsError)
                {
                    throw new CbsProxyProcessRequestException(cbsFtResponse.CbsResponseBase.ErrorMessage);
                }
            }
            catch (Exception e)
            {
                DropStore();
                throw e as CbsProxyProcessRequestException ?? new CbsProxyProcessRequestException(
                    "Error Occured while executing transaction in CL CBS Middleware. Cbs Transaction might be executed successfully");
            }
            return result;
        }

        /// <summary>
        /// Sends the transfer fields to the CBS through the validate processor. The result is
        /// handled like a create: on success the returned number becomes the profile's CbsFtTxNo
        /// and Status becomes OutwardFtPassed.
        /// </summary>
        public TallatorCbsFtResponse SendOutwardFundTransferValidateRequest(TallatorCbsFtRequest cbsFtRequest)
        {
            var result = new TallatorCbsFtResponse();
            T24CbsTraceIdWiseTransactionProfile t24TransactionProfile = RepoStore.T24TransactionProfileRepository.GetOrCreateNew(cbsFtRequest.CallerTraceIdId);

            // There is no check for an existing number here. A profile that already passed but is
            // not authorized is therefore sent again.
            if (t24TransactionProfile.Status != (int)TALLATORCbsProviderProxyEntityStatus.OutwardFt &&
                !t24TransactionProfile.CbsFtTxNo.IsNullOrEmtpy() && !t24TransactionProfile.CbsAuthorizationTxNo.IsNullOrEmtpy())
            {
                result.CbsRemarks = "Already authorized. Transaction will be Invalid.";
                // An authorized item gets an empty CbsFtNo, not the stored number, together with
                // the remark.
                result.CbsFtNo = "";
                return result;
            }

            var cbsProcessor =
                _tallatorT24CbsProvider.Factory.GetT24RequestProcessor<CbsFtRequestParam, CbsApiResult>(T24RequestProcessor.OutwardFtValidateRequest);

            // Same fields as the create request; no CbsTransactionNumber is passed.
            var cbsFtRequestParam = new CbsFtRequestParam
            {
                CreditAccountNo = cbsFtRequest.CreditAccount,
                DebitAccountNo = cbsFtRequest.DebitAccount,
                InstrumentRoutingNumber = cbsFtRequest.InstrumentRoutingNumber,
                ChequeSequence = cbsFtRequest.ChequeNo,
                IssueDate = cbsFtRequest.IssueDate ?? DateTime.Now,
                CpsTraceId = cbsFtRequest.CallerTraceIdId,
                PaymentDetails = cbsFtRequest.IssuingOrPresentingBankName,
                IsChargeApplicable = cbsFtRequest.IsChargeApplicable,
                Amount = cbsFtRequest.Amount,
                CbsClearingType = (cbsFtRequest.ClearingSession == ClearingSession.Regular)
                    ? CbsClearingType.Regular
                    : CbsClearingType.Hoc,
                CbsCurrencyName = MapToProcessorCurrency(cbsFtRequest.CurrencyName),
                CbsCurrencyType = cbsFtRequest.IsForeginCurrencyItem ? CbsCurrencyType.Foreign : CbsCurrencyType.Local,
                ChargeAmount = cbsFtRequest.ChargeAmount,
                InternalBranchCode = cbsFtRequest.InternalBranchCode,
                SettlementDate = cbsFtRequest.SettlementDateTime,
                TranCode = cbsFtRequest.AccountTransactionCode,
            };

            CbsApiResult cbsFtResponse = cbsProcessor.ProcessRequest(cbsFtRequestParam);

            t24TransactionProfile.LastProcessDate = DateTime.Now;
            t24TransactionProfile.Status = (int)TALLATORCbsProviderProxyEntityStatus.OutwardFt;

            if (!cbsFtResponse.CbsResponseBase.IsError) {
                t24TransactionProfile.CbsFtTxNo = cbsFtResponse.CbsTransactionNo;
                t24TransactionProfile.Status = (int)TALLATORCbsProviderProxyEntityStatus.OutwardFtPassed;
                result.CbsFtNo = cbsFtResponse.CbsTransactionNo;
                result.CbsRemarks = cbsFtResponse.CbsRemarks;
                t24TransactionProfile.LastErrorCode = null;
                t24TransactionProfile.LastErrorMessage = null;
            }
            else
            {
                t24TransactionProfile.LastErrorCode = cbsFtResponse.CbsResponseBase.ErrorCode;
                t24TransactionProfile.LastErrorMessage =
                    cbsFtResponse.CbsResponseBase.ErrorMessage.Truncate(100);
            }
            // Logged under OutwardFtValidateRequest.
            AddCbsTransactionEvent(cbsFtResponse.CbsResponseBase, cbsFtRequest.CallerTraceIdId, T24CbsRequestType.OutwardFtValidateRequest, cbsFtResponse.CbsTransactionNo);

            try
            {
                SaveChanges();

                if (cbsFtResponse.CbsResponseBase.IsError)
                {
                    throw new CbsProxyProcessRequestException(cbsFtResponse.CbsResponseBase.ErrorMessage);
                }
            }
            catch (Exception e)
            {
                DropStore();
                throw e as CbsProxyProcessRequestException ?? new CbsProxyProcessRequestException(
                    "Error Occured while executing transaction in CL CBS Middleware. Cbs Transaction might be executed successfully");
            }

            return result;
        }

        /// <summary>
        /// Sends a delete for the stored outward fund transfer number. It accepts the same statuses
        /// as SendOutwardAuthorizationRequest. On success it ends in the same status,
        /// OutwardFtAuthorizationPassed, with both CbsFtTxNo and CbsAuthorizationTxNo set to the
        /// number the delete returned.
        /// </summary>
        public void SendOutwardDeleteRequest(string traceId, string internalBranchCode) {
            T24CbsTraceIdWiseTransactionProfile t24TransactionProfile = RepoStore.T24TransactionProfileRepository.GetTransactionProfile(traceId);
            // Only OutwardFtPassed and OutwardFtAuthorizationSent may proceed. The second lets a
            // call retry after an earlier attempt failed and left the profile in the Sent state.
            if (t24TransactionProfile == null || (t24TransactionProfile.Status != (int) TALLATORCbsProviderProxyEntityStatus.OutwardFtPassed && t24TransactionProfile.Status!= (int)TALLATORCbsProviderProxyEntityStatus.OutwardFtAuthorizationSent)) {
                // A missing profile, or one whose transfer never passed, has no number to act on.
                if (t24TransactionProfile == null || t24TransactionProfile.Status == (int) TALLATORCbsProviderProxyEntityStatus.OutwardFt) {
                    throw new CbsProxyProcessRequestException("Ft not found. Please generate Ft first.");
                }
                // Every other status gets this message, whatever stage it names.
                throw new CbsProxyProcessRequestException(string.Format("Request already authorized for trace id => {0}",traceId));
            }
            // Status moves to the Sent state before the call. If the CBS returns an error, the
            // status stays there and is saved, which is the state the check above accepts for a
            // retry.
            t24TransactionProfile.Status = (int) TALLATORCbsProviderProxyEntityStatus.OutwardFtAuthorizationSent;

            var cbsProcessor =
                _tallatorT24CbsProvider.Factory.GetT24RequestProcessor<CbsAuthorizationRequestParam, T24CbsResponse>(T24RequestProcessor.OutwardFtDeleteRequest);
            // The CBS identifies the transaction by the stored fund transfer number.
            T24CbsResponse cbsAuthorizationResponse = cbsProcessor.ProcessRequest(new CbsAuthorizationRequestParam
            {
                T24CbsTransactionIdentifier = t24TransactionProfile.CbsFtTxNo,
                InternalBranchCode = internalBranchCode
            });


            t24TransactionProfile.LastProcessDate = DateTime.Now;
            if (!cbsAuthorizationResponse.CbsResponseBase.IsError) {
                // Both numbers are overwritten with the delete's number, so the earlier fund
                // transfer number is no longer on the profile after a successful delete.
                t24TransactionProfile.CbsFtTxNo = cbsAuthorizationResponse.CbsTransactionNo;
                t24TransactionProfile.CbsAuthorizationTxNo = cbsAuthorizationResponse.CbsTransactionNo;
                t24TransactionProfile.Status = (int) TALLATORCbsProviderProxyEntityStatus.OutwardFtAuthorizationPassed;
                t24TransactionProfile.LastErrorCode = null;
                t24TransactionProfile.LastErrorMessage = null;
            }
            else {
                t24TransactionProfile.LastErrorCode = cbsAuthorizationResponse.CbsResponseBase.ErrorCode;
                t24TransactionProfile.LastErrorMessage =
                    cbsAuthorizationResponse.CbsResponseBase.ErrorMessage.Truncate(100);
            }
            // Logged under OutwardFtDeletRequest.
            AddCbsTransactionEvent(cbsAuthorizationResponse.CbsResponseBase, traceId, T24CbsRequestType.OutwardFtDeletRequest, cbsAuthorizationResponse.CbsTransactionNo);

            try {
                SaveChanges();

                if (cbsAuthorizationResponse.CbsResponseBase.IsError) {
                    throw new CbsProxyProcessRequestException(cbsAuthorizationResponse.CbsResponseBase.ErrorMessage);
                }
            }
            catch (Exception e) {
                DropStore();
                throw e as CbsProxyProcessRequestException ?? new CbsProxyProcessRequestException("Error Occured while executing transaction in CL CBS Middleware. Cbs Transaction might be executed successfully");
            }

        }

        /// <summary>
        /// Authorizes the outward fund transfer stored on the profile. The outward CC number
        /// returned here is what both collection steps later send to the CBS.
        /// </summary>
        public void SendOutwardAuthorizationRequest(string traceId, string internalBranchCode) {
            T24CbsTraceIdWiseTransactionProfile t24TransactionProfile = RepoStore.T24TransactionProfileRepository.GetTransactionProfile(traceId);
            // Same check as the delete request. OutwardFtPassed, or OutwardFtAuthorizationSent on
            // a retry, may proceed. A missing or unpassed transfer gets "Ft not found", and any
            // later status gets the already-authorized message.
            if (t24TransactionProfile == null || (t24TransactionProfile.Status != (int)TALLATORCbsProviderProxyEntityStatus.OutwardFtPassed && t24TransactionProfile.Status != (int)TALLATORCbsProviderProxyEntityStatus.OutwardFtAuthorizationSent)) {
                if (t24TransactionProfile == null || t24TransactionProfile.Status == (int) TALLATORCbsProviderProxyEntityStatus.OutwardFt) {
                    throw new CbsProxyProcessRequestException("Ft not found. Please generate Ft first.");
                }
                throw new CbsProxyProcessRequestException(string.Format("Request already authorized for trace id => {0}", traceId));
            }
            t24TransactionProfile.Status = (int)TALLATORCbsProviderProxyEntityStatus.OutwardFtAuthorizationSent;

            var cbsProcessor =
                _tallatorT24CbsProvider.Factory.GetT24RequestProcessor<CbsAuthorizationRequestParam, CbsOutwardAuthorizationResponse>(T24RequestProcessor.OutwardAuthorizationRequest);
            // This response type carries OutwardCcNo as well as the transaction number, unlike the
            // plain T24CbsResponse used by the other steps.
            CbsOutwardAuthorizationResponse cbsAuthorizationResponse = cbsProcessor.ProcessRequest(new CbsAuthorizationRequestParam
            {
                T24CbsTransactionIdentifier = t24TransactionProfile.CbsFtTxNo,
                InternalBranchCode = internalBranchCode
            });
            t24TransactionProfile.LastProcessDate = DateTime.Now;
            if (!cbsAuthorizationResponse.CbsResponseBase.IsError) {
                // CbsOutwardCCNo is set only here. The collection check requires
                // OutwardFtAuthorizationPassed, which is also set only on this success path.
                t24TransactionProfile.CbsAuthorizationTxNo = cbsAuthorizationResponse.CbsTransactionNo;
                t24TransactionProfile.CbsOutwardCCNo = cbsAuthorizationResponse.OutwardCcNo;
                t24TransactionProfile.Status = (int)TALLATORCbsProviderProxyEntityStatus.OutwardFtAuthorizationPassed;
                t24TransactionProfile.LastErrorCode = null;
                t24TransactionProfile.LastErrorMessage = null;
            }
            else {
                t24TransactionProfile.LastErrorCode = cbsAuthorizationResponse.CbsResponseBase.ErrorCode;
                t24TransactionProfile.LastErrorMessage =
                    cbsAuthorizationResponse.CbsResponseBase.ErrorMessage.Truncate(100);
            }
            // Logged under OutwardAuthorizatinRequest.
            AddCbsTransactionEvent(cbsAuthorizationResponse.CbsResponseBase, traceId, T24CbsRequestType.OutwardAuthorizatinRequest, cbsAuthorizationResponse.CbsTransactionNo);

            try {
                SaveChanges();

                if (cbsAuthorizationResponse.CbsResponseBase.IsError) {
                    throw new CbsProxyProcessRequestException(cbsAuthorizationResponse.CbsResponseBase.ErrorMessage);
                }
            }
            catch (Exception e) {
                DropStore();
                throw e as CbsProxyProcessRequestException ?? new CbsProxyProcessRequestException("Error Occured while executing transaction in CL CBS Middleware. Cbs Transaction might be executed successfully");
            }
        }

        /// <summary>
        /// Reports the collection result for an authorized outward item, identified by the outward
        /// CC number from the authorization step. A returned instrument is sent as Unpaid and any
        /// other as Paid.
        /// </summary>
        public void SendOutwardCollectionRequest(string traceId, string internalBranchCode, bool isInstrumentReturned) {
            T24CbsTraceIdWiseTransactionProfile t24TransactionProfile = RepoStore.T24TransactionProfileRepository.GetTransactionProfile(traceId);
            // OutwardFtAuthorizationPassed, or OutwardCollectionSent on a retry, may proceed. The
            // checks below pick the message for every other status.
            if (t24TransactionProfile == null ||
                (t24TransactionProfile.Status != (int) TALLATORCbsProviderProxyEntityStatus.OutwardFtAuthorizationPassed &&
                 t24TransactionProfile.Status != (int) TALLATORCbsProviderProxyEntityStatus.OutwardCollectionSent)) {
                if (t24TransactionProfile == null || t24TransactionProfile.Status == (int) TALLATORCbsProviderProxyEntityStatus.OutwardFt) {
                    throw new CbsProxyProcessRequestException("Ft not found. Please generate Ft first.");
                }
                // A transfer that passed but is not yet authorized is reported with its fund
                // transfer number. This includes one left in OutwardFtAuthorizationSent by a
                // failed authorization.
                if (t24TransactionProfile.Status == (int) TALLATORCbsProviderProxyEntityStatus.OutwardFtPassed ||
                    t24TransactionProfile.Status == (int) TALLATORCbsProviderProxyEntityStatus.OutwardFtAuthorizationSent) {
                    throw new CbsProxyProcessRequestException(string.Format("Ft not authorized yet. Cbs Ft No => {0}", 
                        t24TransactionProfile.CbsFtTxNo));
                }
                // Any remaining status, such as OutwardCollectionPassed or the collection
                // authorization states, lands here. A repeat call after success therefore throws
                // rather than sending again.
                throw new CbsProxyProcessRequestException(string.Format("Outward collection request is already sent. Trace id => {0}",
                    traceId));
            }
            // Marked Sent before the call so that a failed attempt can be retried, as in the
            // authorization step.
            t24TransactionProfile.Status = (int)TALLATORCbsProviderProxyEntityStatus.OutwardCollectionSent;

            var cbsProcessor =
                _tallatorT24CbsProvider.Factory.GetT24RequestProcessor<CbsCollectionRequestParam, T24CbsResponse>(T24RequestProcessor.OutwardCollectionRequest);
            // CbsCollectionStaus is set only in this step; the collection authorization request
            // leaves it unset.
            T24CbsResponse cbsCollectionResponse = cbsProcessor.ProcessRequest(new CbsCollectionRequestParam
            {
                T24CbsTransactionIdentifier = t24TransactionProfile.CbsOutwardCCNo,
                CbsCollectionStaus = isInstrumentReturned? T24CbsCollectionStaus.Unpaid : T24CbsCollectionStaus.Paid,
                InternalBranchCode = internalBranchCode,
            });

            t24TransactionProfile.LastProcessDate = DateTime.Now;
            // Only the collection number is stored, and the CC number stays in place for the
            // authorization step.
            if (!cbsCollectionResponse.CbsResponseBase.IsError) {
                t24TransactionProfile.CbsOutwardCollectionTxNo = cbsCollectionResponse.CbsTransactionNo;
                t24TransactionProfile.Status = (int)TALLATORCbsProviderProxyEntityStatus.OutwardCollectionPassed;
                t24TransactionProfile.LastErrorCode = null;
                t24TransactionProfile.LastErrorMessage = null;
            }
            else {
                t24TransactionProfile.LastErrorCode = cbsCollectionResponse.CbsResponseBase.ErrorCode;
                t24TransactionProfile.LastErrorMessage =
                    cbsCollectionResponse.CbsResponseBase.ErrorMessage.Truncate(100);
            }
            // Logged under OutwardCollectonRequest.
            AddCbsTransactionEvent(cbsCollectionResponse.CbsResponseBase, traceId, T24CbsRequestType.OutwardCollectonRequest, cbsCollectionResponse.CbsTransactionNo);

            try {
                SaveChanges();

                if (cbsCollectionResponse.CbsResponseBase.IsError) {
                    throw new CbsProxyProcessRequestException(cbsCollectionResponse.CbsResponseBase.ErrorMessage);
                }
            }
            catch (Exception e) {
                DropStore();
                throw e as CbsProxyProcessRequestException ?? new CbsProxyProcessRequestException("Error Occured while executing transaction in CL CBS Middleware. Cbs Transaction might be executed successfully");
            }
        }

        /// <summary>
        /// Authorizes the collection recorded for the item, again identified by the outward CC
        /// number.
        /// </summary>
        public void SendOutwardCollectionAuthorizationRequest(string traceId, string internalBranchCode) {
            T24CbsTraceIdWiseTransactionProfile t24TransactionProfile = RepoStore.T24TransactionProfileRepository.GetTransactionProfile(traceId);
            // OutwardCollectionPassed, or OutwardCollectionAuthorizationSent on a retry, may
            // proceed.
            if (t24TransactionProfile == null ||
                (t24TransactionProfile.Status != (int) TALLATORCbsProviderProxyEntityStatus.OutwardCollectionPassed &&
                 t24TransactionProfile.Status != (int) TALLATORCbsProviderProxyEntityStatus.OutwardCollectionAuthorizationSent)) {
                if (t24TransactionProfile == null || t24TransactionProfile.Status == (int)TALLATORCbsProviderProxyEntityStatus.OutwardFt) {
                    throw new CbsProxyProcessRequestException("Ft not found. Please generate Ft first.");
                }
                if (t24TransactionProfile.Status == (int) TALLATORCbsProviderProxyEntityStatus.OutwardFtPassed ||
                    t24TransactionProfile.Status == (int) TALLATORCbsProviderProxyEntityStatus.OutwardFtAuthorizationSent) {
                    throw new CbsProxyProcessRequestException(string.Format("Ft not authorized yet. Cbs Ft No => {0}",
                        t24TransactionProfile.CbsFtTxNo));
                }
                // An authorized transfer whose collection has not passed is rejected. This
                // includes a collection left in OutwardCollectionSent by a failed attempt.
                if (t24TransactionProfile.Status == (int) TALLATORCbsProviderProxyEntityStatus.OutwardFtAuthorizationPassed ||
                    t24TransactionProfile.Status == (int) TALLATORCbsProviderProxyEntityStatus.OutwardCollectionSent) {
                    throw new CbsProxyProcessRequestException(string.Format("Collection request not sent yet. Trace Id => {0}", traceId));
                }
                // Any other status, such as OutwardCollectionAuthorizationPassed after a completed
                // run, returns without contacting the CBS or throwing. A repeat call after success
                // is therefore a silent no-op.
                return;
            }
            t24TransactionProfile.Status = (int) TALLATORCbsProviderProxyEntityStatus.OutwardCollectionAuthorizationSent;

            var cbsProcessor =
                _tallatorT24CbsProvider.Factory.GetT24RequestProcessor<CbsCollectionRequestParam, T24CbsResponse>(T24RequestProcessor.OutwardCollectionAuthorizationRequest);
            // No collection status is set on this request, only the identifier and branch code.
            T24CbsResponse cbsCollectionResponse = cbsProcessor.ProcessRequest(new CbsCollectionRequestParam {
                T24CbsTransactionIdentifier = t24TransactionProfile.CbsOutwardCCNo,
                InternalBranchCode = internalBranchCode
            });

            t24TransactionProfile.LastProcessDate = DateTime.Now;
            if (!cbsCollectionResponse.CbsResponseBase.IsError) {
                t24TransactionProfile.CbsOutwardCollectionAuthorizationTxNo = cbsCollectionResponse.CbsTransactionNo;
                t24TransactionProfile.LastErrorCode = null;
                t24TransactionProfile.LastErrorMessage = null;
                // This is the last status of the outward chain, and no method here moves it
                // further.
                t24TransactionProfile.Status = (int) TALLATORCbsProviderProxyEntityStatus.OutwardCollectionAuthorizationPassed;
            }
            else {
                t24TransactionProfile.LastErrorCode = cbsCollectionResponse.CbsResponseBase.ErrorCode;
                t24TransactionProfile.LastErrorMessage =
                    cbsCollectionResponse.CbsResponseBase.ErrorMessage.Truncate(100);
            }
            AddCbsTransactionEvent(cbsCollectionResponse.CbsResponseBase, traceId, T24CbsRequestType.OutwardCollectionAuthorizationRequest, cbsCollectionResponse.CbsTransactionNo);

            try {
                SaveChanges();

                if (cbsCollectionResponse.CbsResponseBase.IsError) {
                    throw new CbsProxyProcessRequestException(cbsCollectionResponse.CbsResponseBase.ErrorMessage);
                }
            }
            catch (Exception e) {
                DropStore();
                throw e as CbsProxyProcessRequestException ?? new CbsProxyProcessRequestException("Error Occured while executing transaction in CL CBS Middleware. Cbs Transaction might be executed successfully");
            }
        }

        /// <summary>
        /// Creates the inward fund transfer once per trace id, with the same retry rule as the
        /// outward create. InwardFt marks a failed attempt and lets the next call resend. A stored
        /// number under any other status is returned without contacting the CBS.
        /// </summary>
        public TallatorCbsFtResponse SendInwardFundTransferRequest(TallatorCbsFtRequest cbsFtRequest) {
            var result = new TallatorCbsFtResponse();
            T24CbsTraceIdWiseTransactionProfile t24TransactionProfile = RepoStore.T24TransactionProfileRepository.GetOrCreateNew(cbsFtRequest.CallerTraceIdId);

            bool isAlreadyProcessed = t24TransactionProfile.Status != (int)TALLATORCbsProviderProxyEntityStatus.InwardFt &&
                                      !t24TransactionProfile.CbsFtTxNo.IsNullOrEmtpy();

            if (isAlreadyProcessed) {
                result.CbsFtNo = t24TransactionProfile.CbsFtTxNo;
                return result;
            }

            var cbsProcessor =
                _tallatorT24CbsProvider.Factory.GetT24RequestProcessor<CbsFtRequestParam, CbsApiResult>(
                    T24RequestProcessor.InwardFundTransferRequest);

            // Only the debit account goes through GetMappedAccount; the credit account is sent as
            // given.
            var cbsFtRequestParam = new CbsFtRequestParam {
                CreditAccountNo = cbsFtRequest.CreditAccount,
                DebitAccountNo = GetMappedAccount(cbsFtRequest.DebitAccount),
                InstrumentRoutingNumber = cbsFtRequest.InstrumentRoutingNumber,
                ChequeSequence = cbsFtRequest.ChequeNo,
                IssueDate = cbsFtRequest.IssueDate ?? DateTime.Now,
                CpsTraceId = cbsFtRequest.CallerTraceIdId,
                PaymentDetails = cbsFtRequest.IssuingOrPresentingBankName,
                IsChargeApplicable = cbsFtRequest.IsChargeApplicable,
                Amount = cbsFtRequest.Amount,
                CbsClearingType = (cbsFtRequest.ClearingSession == ClearingSession.Regular)
                    ? CbsClearingType.Regular
                    : CbsClearingType.Hoc,
                CbsCurrencyName = MapToProcessorCurrency(cbsFtRequest.CurrencyName),
                CbsCurrencyType = cbsFtRequest.IsForeginCurrencyItem ? CbsCurrencyType.Foreign : CbsCurrencyType.Local,
                ChargeAmount = cbsFtRequest.ChargeAmount,
                InternalBranchCode = cbsFtRequest.InternalBranchCode,
                SettlementDate = cbsFtRequest.SettlementDateTime,
                TranCode = cbsFtRequest.AccountTransactionCode,
            };

            CbsApiResult cbsFtResponse = cbsProcessor.ProcessRequest(cbsFtRequestParam);

            t24TransactionProfile.LastProcessDate = DateTime.Now;
            t24TransactionProfile.Status = (int)TALLATORCbsProviderProxyEntityStatus.InwardFt;

            if (!cbsFtResponse.CbsResponseBase.IsError) {

                t24TransactionProfile.CbsFtTxNo = cbsFtResponse.CbsTransactionNo;
                result.CbsFtNo = cbsFtResponse.CbsTransactionNo;
                result.CbsRemarks = cbsFtResponse.CbsRemarks;
                t24TransactionProfile.LastErrorCode = null;
                t24TransactionProfile.LastErrorMessage = null;
                t24TransactionProfile.Status = (int)TALLATORCbsProviderProxyEntityStatus.InwardFtPassed;

            }
            else {
                t24TransactionProfile.LastErrorCode = cbsFtResponse.CbsResponseBase.ErrorCode;
                t24TransactionProfile.LastErrorMessage =
                    cbsFtResponse.CbsResponseBase.ErrorMessage.Truncate(100);
            }

            // Logged under InwardFtRequest.
            AddCbsTransactionEvent(cbsFtResponse.CbsResponseBase, cbsFtRequest.CallerTraceIdId, T24CbsRequestType.InwardFtRequest, cbsFtResponse.CbsTransactionNo);

            try {
                SaveChanges();

                if (cbsFtResponse.CbsResponseBase.IsError) {
                    throw new CbsProxyProcessRequestException(cbsFtResponse.CbsResponseBase.ErrorMessage);
                }
            }
            catch (Exception e) {
                DropStore();
                throw e as CbsProxyProcessRequestException ?? new CbsProxyProcessRequestException("Error Occured while executing transaction in CL CBS Middleware. Cbs Transaction might be executed successfully");
            }
            return result;
        }

        /// <summary>
        /// Opens a new account-mapper store for each call and disposes it once the query has run.
        /// </summary>
        private string GetMappedAccount(string debitAccount)
        {
            using (var store = new MBLCBSAccountEntities())
                {
                // Returns the CbsAccount of the first row whose ChequeAccount equals the debit
                // account. It falls back to the debit account itself when no row matches or the
                // mapped value is null. With several matching rows, the query sets no order, so
                // which row is used depends on the store.
                return
                    (from mappedAccount in store.AccountMappers where mappedAccount.ChequeAccount == debitAccount select mappedAccount.CbsAccount).FirstOrDefault() ?? debitAccount;
                }
        }

        /// <summary>
        /// Authorizes the inward fund transfer by its stored number. Unlike the outward steps, it
        /// throws only when no transfer has passed.
        /// </summary>
        public void SendInwardAuthorizationRequest(string traceId, string internalBranchCode) {
            T24CbsTraceIdWiseTransactionProfile t24TransactionProfile =
                RepoStore.T24TransactionProfileRepository.GetTransactionProfile(traceId);
            // InwardFtPassed, or InwardAuthorizationSent on a retry, may proceed.
            if (t24TransactionProfile == null || (t24TransactionProfile.Status != (int)TALLATORCbsProviderProxyEntityStatus.InwardFtPassed && t24TransactionProfile.Status != (int)TALLATORCbsProviderProxyEntityStatus.InwardAuthorizationSent))
            {
                if (t24TransactionProfile == null || t24TransactionProfile.Status == (int)TALLATORCbsProviderProxyEntityStatus.InwardFt)
                {
                    throw new CbsProxyProcessRequestException("Ft not found. Please generate Ft first.");
                }
                // Every other status, for example InwardAuthorizationPassed after a success,
                // returns quietly without a CBS call or a save.
                return;
            }
            // Set before the call so a failed attempt stays in the Sent state and is accepted
            // again by the next call.
            t24TransactionProfile.Status = (int)TALLATORCbsProviderProxyEntityStatus.InwardAuthorizationSent;

            var cbsProcessor =
                _tallatorT24CbsProvider.Factory.GetT24RequestProcessor<CbsAuthorizationRequestParam, T24CbsResponse>(T24RequestProcessor.InwardAuthorizationRequest);
            T24CbsResponse cbsAuthorizationResponse = cbsProcessor.ProcessRequest(new CbsAuthorizationRequestParam
            {
                T24CbsTransactionIdentifier = t24TransactionProfile.CbsFtTxNo,
                InternalBranchCode = internalBranchCode
            });
            t24TransactionProfile.LastProcessDate = DateTime.Now;
            if (!cbsAuthorizationResponse.CbsResponseBase.IsError) {
                // Only the authorization number is added; CbsFtTxNo is left as it was.
                t24TransactionProfile.CbsAuthorizationTxNo = cbsAuthorizationResponse.CbsTransactionNo;
                t24TransactionProfile.LastErrorCode = null;
                t24TransactionProfile.LastErrorMessage = null;
                t24TransactionProfile.Status = (int)TALLATORCbsProviderProxyEntityStatus.InwardAuthorizationPassed;
            }
            else
            {
                t24TransactionProfile.LastErrorCode = cbsAuthorizationResponse.CbsResponseBase.ErrorCode;
                t24TransactionProfile.LastErrorMessage =
                    cbsAuthorizationResponse.CbsResponseBase.ErrorMessage.Truncate(100);
            }
            // Logged under InwardAuthorizationRequest.
            AddCbsTransactionEvent(cbsAuthorizationResponse.CbsResponseBase, traceId, T24CbsRequestType.InwardAuthorizationRequest, cbsAuthorizationResponse.CbsTransactionNo);

            try {
                SaveChanges();

                if (cbsAuthorizationResponse.CbsResponseBase.IsError) {
                    throw new CbsProxyProcessRequestException(cbsAuthorizationResponse.CbsResponseBase.ErrorMessage);
                }
            }
            catch (Exception e) {
                DropStore();
                throw e as CbsProxyProcessRequestException ?? new CbsProxyProcessRequestException("Error Occured while executing transaction in CL CBS Middleware. Cbs Transaction might be executed successfully");
            }
        }

        /// <summary>
        /// Looks up the balance and holder name for an account by trying one or more CBS account
        /// ids in order. It returns the first id that answers without an error, and no profile,
        /// event or save is involved.
        /// </summary>
        public TallatorBalanceQueryResponse QueryBalance(string accountNumber,
            string internalBranchCode) {
            var cbsProcessor =
                _tallatorT24CbsProvider.Factory.GetT24RequestProcessor<TallatorBalanceEnquiryRequest, T24CbsBalanceEnquiryResponse>(T24RequestProcessor.TallatorBalanceEnquiryRequest);

            // Only a 13-character number is mapped; a number of any other length is sent
            // unchanged. A null number throws on Length.
            var isTallatorAccount= accountNumber.Length == 13;
            var mappedAccountIdList = new List<string>();
            if (isTallatorAccount)
            {
                if (!_tallatorT24CbsProxyConfig.ShouldUseAccountMapperDb)
                {
                    // Each configured prefix is put in front of the number. With prefixes "P1,P2"
                    // the list is P1 plus the number, then P2 plus the number, tried in that
                    // order.
                    mappedAccountIdList.AddRange(T24AccountPrefix.Select(prefix =>prefix+accountNumber));
                }
                else
                {
                    // With the mapper store turned on, only one id is tried: the mapped
                    // CbsAccount, or the number itself when no row maps it.
                    using (var store = new MBLCBSAccountEntities())
                    {
                        string cbsAccount =
                            (from mappedAccount in store.AccountMappers where mappedAccount.ChequeAccount == accountNumber select mappedAccount.CbsAccount).FirstOrDefault();
                       mappedAccountIdList.Add(cbsAccount ?? accountNumber);
                    }
                 }
            }else
            {
                mappedAccountIdList.Add(accountNumber);
            }

                // Responses with an error are skipped without being recorded. An exception thrown
                // by a processor call ends the loop at once and leaves the method.
                foreach (var mappedAccountId in mappedAccountIdList)
                {
                    var balanceQueryResponse = cbsProcessor.ProcessRequest(new TallatorBalanceEnquiryRequest
                    {
                        AccountNumber = mappedAccountId,
                        InternalBranchCode = internalBranchCode
                    });
                    if (!balanceQueryResponse.CbsResponseBase.IsError)
                    {
                        // T24AccountNumber reports which id answered, which may differ from the
                        // account number passed in.
                        return new TallatorBalanceQueryResponse()
                        {
                            T24AccountNumber = mappedAccountId,
                            AccountBalance = balanceQueryResponse.AccountBalance,
                            AccountHolderName = balanceQueryResponse.AccountHolderName,
                        };
                    }
                }
                // Reached when every id returned an error, including when the list held one id.
                // The individual CBS errors are not passed on.
                throw new CbsProxyProcessRequestException("Account Info not available. Please try again.");
         }

        /// <summary>
        /// Maps the request currency one to one onto the processor's currency for six values.
        /// </summary>
        private T24CbsCurrencyName MapToProcessorCurrency(CurrencyName currencyName) {
            switch (currencyName) {
                case CurrencyName.BDT:
                    return T24CbsCurrencyName.BDT;
                case CurrencyName.USD:
                    return T24CbsCurrencyName.USD;
                case CurrencyName.CAD:
                    return T24CbsCurrencyName.CAD;
                case CurrencyName.JPY:
                    return T24CbsCurrencyName.JPY;
                case CurrencyName.GBP:
                    return T24CbsCurrencyName.GBP;
                case CurrencyName.EUR:
                    return T24CbsCurrencyName.EUR;
                // Any other value throws ArgumentOutOfRangeException naming the parameter. Because
                // the mapping runs while the request fields are built, the CBS is not contacted.
                default:
                    throw new ArgumentOutOfRangeException("currencyName");
            }
        }

        /// <summary>
        /// Reads every setting through ProxySettings from a single RepoStore, which is disposed
        /// when the reads finish.
        /// </summary>
        private static void LoadCbsConfigParam() {

            using (var store = new RepoStore()) {
                // The null check keeps a config that is already loaded, so a second call changes
                // nothing.
                if (_tallatorT24CbsProxyConfig == null) {
                    // Each setting is read with the type its property expects: the timeout as an
                    // int, the mapper switch as a bool and the rest as strings. A setting that
                    // fails to load aborts the whole config.
                    _tallatorT24CbsProxyConfig = new TallatorT24CbsProxyConfig {
                        CbsWebServiceUrl = ProxySettings.LoadSetting<string>(store, CbsWebServiceUrlKey),
                        InputterUserId = ProxySettings.LoadSetting<string>(store, CbsInputterUserIdKey),
                        InputterPassword = ProxySettings.LoadSetting<string>(store, CbsInputterPasswordKey),
                        AuthorizerUserId = ProxySettings.LoadSetting<string>(store, CbsAuthorizerUserIdKey),
                        AuthorizerPassword = ProxySettings.LoadSetting<string>(store, CbsAuthorizerPasswordKey),
                        CbsInputStringTemplateDir = ProxySettings.LoadSetting<string>(store, CbsInputStringTemplateDirKey),

                        CbsApiMethod = ProxySettings.LoadSetting<string>(store, CbsApiMiddlewareCommonMethodNameKey),
                        CbsApiRefno = ProxySettings.LoadSetting<string>(store, CbsApiMiddlewareCommonRefKey),
                        CbsApiMiddlewareUserId = ProxySettings.LoadSetting<string>(store, CbsApiMiddlewareUserIdKey),
                        CbsApiMiddlewarePassword = ProxySettings.LoadSetting<string>(store, CbsApiMiddlewarePasswordKey),

                        ApiRequestTimeout = ProxySettings.LoadSetting<int>(store, CbsApiRequestTimeOutKey),
                        CommaSeparatedAccountIdPrefix = ProxySettings.LoadSetting<string>(store, T24CommaSeparatedCbsAccountPrefixKey),
                        ShouldUseAccountMapperDb = ProxySettings.LoadSetting<bool>(store, ShouldUseAccountMapperDbKey),
                    };
                }
            }
        }
    }
}
