/*
 * Drives TALLATORCbsProviderProxy into its failure and guard paths against the shared database and
 * TallatorCbsStandIn. It covers a CBS rejection that is recorded and then retried, and a save that
 * fails after the CBS call. It also checks the status guards that refuse steps out of order, the
 * remarks returned by edit and validate, and a balance query that no candidate answers. The last
 * test points a communicator at an endpoint with no listener. The fixture arrives through the
 * constructor, giving the database path and the settings.
 */
using System.Data.SQLite;
using Allavo.Bacps.CbsMiddleware.BankProcessor.TallatorCbsProvider;
using Allavo.Bacps.CbsMiddleware.BankProcessor.TallatorCbsProvider.Request;
using Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Enumeration;
using Allavo.Bacps.CbsMiddleware.CbsProviderProxy.ProxyBL;
using Allavo.Bacps.CbsMiddleware.CbsProviderProxy.ProxyException;
using Allavo.Bacps.CbsMiddleware.CbsSystemIntegratorFactory;
using Allavo.Bacps.CbsMiddleware.Common;
using Allavo.Bacps.CbsMiddleware.Common.Dto.Response.T24;
using Xunit;

namespace Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Tests
{
    /// <summary>
    /// The error paths and guards that the jobs rest on.
    /// </summary>
    public class ProxyErrorPathTests : ProxyTestBase
    {
        /// <summary>
        /// The assembly fixture, injected by xUnit, supplies the database file path and the
        /// template directory.
        /// </summary>
        private readonly CbsProxyFixture _fixture;

        public ProxyErrorPathTests(CbsProxyFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void CbsRejection_IsThrownAndRecorded_AndTheItemCanBeRetried()
        {
            // A fresh GUID for each test keeps its profile and events apart from other tests in
            // the shared database.
            string traceId = NewTraceId();

            var exception = Assert.Throws<CbsProxyProcessRequestException>(() =>
                new TALLATORCbsProviderProxy().SendOutwardFundTransferRequest(FtRequest(traceId, OutwardClearingAccount, "010000000000000")));

            Assert.Equal("Account 010000000000000 not found", exception.Message);

            var profile = Profile(traceId);
            // After the rejection the status stays at OutwardFt rather than OutwardFtPassed. The
            // error code and message are kept on the profile, and the failed event stores them as
            // "code|message" in Args.
            AssertStatus(TALLATORCbsProviderProxyEntityStatus.OutwardFt, profile);
            Assert.Equal("EB-ACCOUNT", profile.LastErrorCode);
            Assert.Equal("Account 010000000000000 not found", profile.LastErrorMessage);
            AssertLastEvent(traceId, T24CbsRequestType.OutwardFtRequest, false, "EB-ACCOUNT|Account 010000000000000 not found");

            // A valid request on the same trace id then succeeds and clears LastErrorCode, so a
            // rejected item can be retried.
            string ftNo = new TALLATORCbsProviderProxy().SendOutwardFundTransferRequest(OutwardRequest(traceId)).CbsFtNo;

            Assert.StartsWith("FT", ftNo);
            Assert.Null(Profile(traceId).LastErrorCode);
        }

        [Fact]
        public void SaveFailure_IsThrownAfterTheCbsCall_AndNothingIsRecorded()
        {
            // The "UNSAVED" prefix matches the trigger's LIKE pattern. Other tests use hex GUIDs,
            // which can never start with "U", so only this test's inserts are refused.
            string traceId = "UNSAVED" + NewTraceId();
            using (var connection = new SQLiteConnection("data source=" + _fixture.DatabaseFile))
            {
                connection.Open();
                // IF NOT EXISTS lets the statement run again against the same database without
                // failing. The trigger then stays for the rest of the run and aborts any matching
                // event insert with RAISE(ABORT).
                CbsProxyFixture.Execute(connection, "CREATE TRIGGER IF NOT EXISTS RefuseUnsaved BEFORE INSERT ON T24CbsRequestEvent " +
                    "WHEN NEW.TraceId LIKE 'UNSAVED%' BEGIN SELECT RAISE(ABORT, 'disk refused'); END");
            }

            var exception = Assert.Throws<CbsProxyProcessRequestException>(() =>
                new TALLATORCbsProviderProxy().SendOutwardFundTransferRequest(OutwardRequest(traceId)));

            Assert.Equal("Error Occured while executing transaction in CL CBS Middleware. Cbs Transaction might be executed successfully", exception.Message);
            Assert.Null(Profile(traceId));
        }

        [Fact]
        public void StatusGuards_RefuseAStepOutOfOrder()
        {
            string traceId = NewTraceId();
            var proxy = new TALLATORCbsProviderProxy();
            // Before any FT exists, each later outward step and the inward authorization are
            // refused with the same message.
            AssertRefused("Ft not found. Please generate Ft first.", () => proxy.SendOutwardAuthorizationRequest(traceId, Branch));
            AssertRefused("Ft not found. Please generate Ft first.", () => proxy.SendOutwardDeleteRequest(traceId, Branch));
            AssertRefused("Ft not found. Please generate Ft first.", () => proxy.SendOutwardCollectionRequest(traceId, Branch, false));
            AssertRefused("Ft not found. Please generate Ft first.", () => proxy.SendOutwardCollectionAuthorizationRequest(traceId, Branch));
            AssertRefused("Ft not found. Please generate Ft first.", () => proxy.SendInwardAuthorizationRequest(traceId, Branch));

            string ftNo = proxy.SendOutwardFundTransferRequest(OutwardRequest(traceId)).CbsFtNo;
            // Once the FT exists but is not yet authorized, both collection steps are refused, and
            // the message names the stored FT number.
            AssertRefused("Ft not authorized yet. Cbs Ft No => " + ftNo, () => proxy.SendOutwardCollectionRequest(traceId, Branch, false));
            AssertRefused("Ft not authorized yet. Cbs Ft No => " + ftNo, () => proxy.SendOutwardCollectionAuthorizationRequest(traceId, Branch));

            // After authorization, a second authorization and a delete are refused. Collection
            // authorization stays refused until a collection has been sent.
            proxy.SendOutwardAuthorizationRequest(traceId, Branch);
            AssertRefused("Request already authorized for trace id => " + traceId, () => proxy.SendOutwardAuthorizationRequest(traceId, Branch));
            AssertRefused("Request already authorized for trace id => " + traceId, () => proxy.SendOutwardDeleteRequest(traceId, Branch));
            AssertRefused("Collection request not sent yet. Trace Id => " + traceId, () => proxy.SendOutwardCollectionAuthorizationRequest(traceId, Branch));

            // A second collection on the same trace id is refused.
            proxy.SendOutwardCollectionRequest(traceId, Branch, false);
            AssertRefused("Outward collection request is already sent. Trace id => " + traceId, () => proxy.SendOutwardCollectionRequest(traceId, Branch, false));
        }

        [Fact]
        public void EditAndValidate_AnswerWithRemarksWhenThereIsNoFtOrItIsAuthorized()
        {
            string traceId = NewTraceId();

            // Editing with no stored FT returns a remark and no FT number, and creates no profile.
            var editWithoutFt = new TALLATORCbsProviderProxy().SendOutwardFundTransferEditRequest(OutwardRequest(traceId));

            Assert.Equal("No previous CBS transactions found for the Item.", editWithoutFt.CbsRemarks);
            Assert.Null(editWithoutFt.CbsFtNo);
            Assert.Null(Profile(traceId));

            // Once the item is authorized, edit returns the stored FT number with a remark and
            // validate returns an empty number. The event count of 2 is only the FT and
            // authorization events, so neither call adds an event.
            var proxy = AuthorizedOutward(traceId);
            var editAuthorized = proxy.SendOutwardFundTransferEditRequest(OutwardRequest(traceId));
            var validateAuthorized = proxy.SendOutwardFundTransferValidateRequest(OutwardRequest(traceId));

            Assert.Equal("Authorized Item can't be editted.", editAuthorized.CbsRemarks);
            Assert.Equal(Profile(traceId).CbsFtTxNo, editAuthorized.CbsFtNo);
            Assert.Equal("Already authorized. Transaction will be Invalid.", validateAuthorized.CbsRemarks);
            Assert.Equal("", validateAuthorized.CbsFtNo);
            Assert.Equal(2, Events(traceId).Count);
        }

        [Fact]
        public void QueryBalance_ThrowsWhenNoCandidateIsAnswered()
        {
            // This 13-digit account gives two candidates, "01" and "02" plus the account. The test
            // expects neither to be answered, so the proxy throws.
            var exception = Assert.Throws<CbsProxyProcessRequestException>(() => new TALLATORCbsProviderProxy().QueryBalance("0099999999999", Branch));

            Assert.Equal("Account Info not available. Please try again.", exception.Message);
        }

        [Fact]
        public void Communicator_ReturnsAnErrorWhenTheCbsCannotBeReached()
        {
            // The test expects nothing to listen on loopback port 1, so the HTTP call cannot
            // connect. The timeout is 5000 as in the settings.
            var communicator = IntegratorFactory.CreateCbsCommunicator(new TallatorCbsIntegratorSettings
            {
                WebServiceUrl = "http://127.0.0.1:1/",
                CbsInputStringTemplateDir = _fixture.Settings["T24CbsInputStringTemplateDir"],
                ApiRequestTimeout = 5000
            });

            // The processor is picked by the T24RequestProcessor value. An unreachable CBS comes
            // back as an error response with code "HTTP" instead of an exception.
            var response = communicator.Factory.GetT24RequestProcessor<TallatorBalanceEnquiryRequest, T24CbsBalanceEnquiryResponse>(T24RequestProcessor.TallatorBalanceEnquiryRequest)
                .ProcessRequest(new TallatorBalanceEnquiryRequest { AccountNumber = CustomerAccount, InternalBranchCode = Branch });

            Assert.True(response.CbsResponseBase.IsError);
            Assert.Equal("HTTP", response.CbsResponseBase.ErrorCode);
        }

        /// <summary>
        /// Checks both the exception type and its exact message, so a refusal for a different
        /// reason fails the test.
        /// </summary>
        private static void AssertRefused(string message, System.Action step)
        {
            Assert.Equal(message, Assert.Throws<CbsProxyProcessRequestException>(step).Message);
        }
    }
}
