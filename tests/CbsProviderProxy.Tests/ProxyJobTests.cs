/*
 * Runs each proxy job once through TALLATORCbsProviderProxy, its communicator and
 * TallatorCbsStandIn over HTTP. Every test uses a fresh trace id and checks three things: the
 * response, the status and numbers stored on the transaction profile, and the last request event.
 * The outward jobs build on one another in order: FT, then authorization, then collection, then
 * collection authorization. AuthorizedOutward supplies the first two steps when a test starts
 * later in that chain. The inward FT and balance query stand alone, and the balance query shows
 * how account prefixes are tried.
 */
using System;
using Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Enumeration;
using Allavo.Bacps.CbsMiddleware.CbsProviderProxy.ProxyBL;
using Xunit;

namespace Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Tests
{
    /// <summary>
    /// One test a job, through the proxy, its communicator and the CBS stand-in.
    /// </summary>
    public class ProxyJobTests : ProxyTestBase
    {
        [Fact]
        public void OutwardFundTransfer_StoresTheFtNumber_AndARepeatReturnsItWithoutCallingTheCbs()
        {
            string traceId = NewTraceId();
            var response = new TALLATORCbsProviderProxy().SendOutwardFundTransferRequest(OutwardRequest(traceId));
            // A second proxy instance gets the same FT number, and only one event exists
            // afterwards. This shows the repeat is answered from the stored profile without a new
            // CBS request.
            var repeat = new TALLATORCbsProviderProxy().SendOutwardFundTransferRequest(OutwardRequest(traceId));

            Assert.StartsWith("FT", response.CbsFtNo);
            Assert.Equal(response.CbsFtNo, repeat.CbsFtNo);
            var profile = Profile(traceId);
            Assert.Equal(response.CbsFtNo, profile.CbsFtTxNo);
            AssertStatus(TALLATORCbsProviderProxyEntityStatus.OutwardFtPassed, profile);
            Assert.Single(Events(traceId));
            AssertLastEvent(traceId, T24CbsRequestType.OutwardFtRequest, true, response.CbsFtNo);
        }

        [Fact]
        public void OutwardFundTransferEdit_AmendsTheStoredFt()
        {
            string traceId = NewTraceId();
            var proxy = new TALLATORCbsProviderProxy();
            string ftNo = proxy.SendOutwardFundTransferRequest(OutwardRequest(traceId)).CbsFtNo;

            // The amount changes from 1500 to 2500. The FT number and the OutwardFtPassed status
            // stay the same, and an edit event is added.
            var response = proxy.SendOutwardFundTransferEditRequest(OutwardRequest(traceId, 2500));

            Assert.Equal(ftNo, response.CbsFtNo);
            AssertStatus(TALLATORCbsProviderProxyEntityStatus.OutwardFtPassed, Profile(traceId));
            AssertLastEvent(traceId, T24CbsRequestType.OutwardFtEditRequest, true, ftNo);
        }

        [Fact]
        public void OutwardFundTransferValidate_StoresNothingInTheCbs_SoTheFtFollows()
        {
            string traceId = NewTraceId();
            var proxy = new TALLATORCbsProviderProxy();

            // Validate runs with no prior FT. It returns an empty FT number, and the event stores
            // an empty Args.
            var response = proxy.SendOutwardFundTransferValidateRequest(OutwardRequest(traceId));

            Assert.Equal("", response.CbsFtNo);
            Assert.Equal("Validated only; nothing stored", response.CbsRemarks);
            AssertLastEvent(traceId, T24CbsRequestType.OutwardFtValidateRequest, true, "");
            // Validation leaves no FT behind, so a real FT on the same trace id still goes ahead.
            Assert.StartsWith("FT", proxy.SendOutwardFundTransferRequest(OutwardRequest(traceId)).CbsFtNo);
        }

        [Fact]
        public void OutwardDelete_RemovesTheFt()
        {
            string traceId = NewTraceId();
            var proxy = new TALLATORCbsProviderProxy();
            string ftNo = proxy.SendOutwardFundTransferRequest(OutwardRequest(traceId)).CbsFtNo;

            // As asserted below, the delete records the FT number in CbsAuthorizationTxNo and
            // moves the status to OutwardFtAuthorizationPassed.
            proxy.SendOutwardDeleteRequest(traceId, Branch);

            var profile = Profile(traceId);
            Assert.Equal(ftNo, profile.CbsAuthorizationTxNo);
            AssertStatus(TALLATORCbsProviderProxyEntityStatus.OutwardFtAuthorizationPassed, profile);
            AssertLastEvent(traceId, T24CbsRequestType.OutwardFtDeletRequest, true, ftNo);
        }

        [Fact]
        public void OutwardAuthorization_StoresTheCcNumber_AndMovesTheAmount()
        {
            string traceId = NewTraceId();
            var proxy = new TALLATORCbsProviderProxy();
            decimal balanceBefore = decimal.Parse(proxy.QueryBalance(CustomerAccount, Branch).AccountBalance);
            string ftNo = proxy.SendOutwardFundTransferRequest(OutwardRequest(traceId)).CbsFtNo;

            proxy.SendOutwardAuthorizationRequest(traceId, Branch);

            var profile = Profile(traceId);
            Assert.Equal(ftNo, profile.CbsAuthorizationTxNo);
            Assert.StartsWith("CC", profile.CbsOutwardCCNo);
            AssertStatus(TALLATORCbsProviderProxyEntityStatus.OutwardFtAuthorizationPassed, profile);
            AssertLastEvent(traceId, T24CbsRequestType.OutwardAuthorizatinRequest, true, ftNo);
            // OutwardRequest credits the customer account with the default 1500. For example, a
            // balance of 100000.00 before the authorization is expected to read 101500.00 after
            // it.
            Assert.Equal(balanceBefore + 1500, decimal.Parse(proxy.QueryBalance(CustomerAccount, Branch).AccountBalance));
        }

        [Fact]
        public void OutwardCollection_PostsTheResultForTheCcNumber()
        {
            string traceId = NewTraceId();

            // The collection is sent with the flag false. The stored collection number must then
            // equal the CC number that the authorization stored.
            AuthorizedOutward(traceId).SendOutwardCollectionRequest(traceId, Branch, false);

            var profile = Profile(traceId);
            Assert.Equal(profile.CbsOutwardCCNo, profile.CbsOutwardCollectionTxNo);
            AssertStatus(TALLATORCbsProviderProxyEntityStatus.OutwardCollectionPassed, profile);
            AssertLastEvent(traceId, T24CbsRequestType.OutwardCollectonRequest, true, profile.CbsOutwardCCNo);
        }

        [Fact]
        public void OutwardCollectionAuthorization_AuthorizesTheCollection()
        {
            string traceId = NewTraceId();
            var proxy = AuthorizedOutward(traceId);
            // This test passes true, where the collection test passes false, before the collection
            // authorization.
            proxy.SendOutwardCollectionRequest(traceId, Branch, true);

            proxy.SendOutwardCollectionAuthorizationRequest(traceId, Branch);

            var profile = Profile(traceId);
            Assert.StartsWith("CC", profile.CbsOutwardCollectionAuthorizationTxNo);
            Assert.Equal(profile.CbsOutwardCCNo, profile.CbsOutwardCollectionAuthorizationTxNo);
            AssertStatus(TALLATORCbsProviderProxyEntityStatus.OutwardCollectionAuthorizationPassed, profile);
            AssertLastEvent(traceId, T24CbsRequestType.OutwardCollectionAuthorizationRequest, true, profile.CbsOutwardCCNo);
        }

        [Fact]
        public void InwardFundTransfer_SendsTheMappedDebitAccount()
        {
            // The debit account here is the cheque account 1234567890123. With routing number
            // 125150000 it matches the fixture's AccountMapper row, which gives 010012345678901.
            string traceId = NewTraceId();

            // The stand-in knows only the CBS account that AccountMapper gives for this cheque account.
            var response = new TALLATORCbsProviderProxy().SendInwardFundTransferRequest(FtRequest(traceId, "1234567890123", InwardClearingAccount));

            Assert.StartsWith("FT", response.CbsFtNo);
            var profile = Profile(traceId);
            Assert.Equal(response.CbsFtNo, profile.CbsFtTxNo);
            AssertStatus(TALLATORCbsProviderProxyEntityStatus.InwardFtPassed, profile);
            AssertLastEvent(traceId, T24CbsRequestType.InwardFtRequest, true, response.CbsFtNo);
        }

        [Fact]
        public void InwardAuthorization_AuthorizesTheInwardFt()
        {
            string traceId = NewTraceId();
            var proxy = new TALLATORCbsProviderProxy();
            string ftNo = proxy.SendInwardFundTransferRequest(FtRequest(traceId, CustomerAccount, InwardClearingAccount)).CbsFtNo;
            // A repeat of the FT on the same proxy returns the stored FT and leaves the item ready.
            Assert.Equal(ftNo, proxy.SendInwardFundTransferRequest(FtRequest(traceId, CustomerAccount, InwardClearingAccount)).CbsFtNo);

            // Unlike the outward flow, a second inward authorization is not refused. The Single
            // check below shows it adds no second authorization event.
            proxy.SendInwardAuthorizationRequest(traceId, Branch);
            proxy.SendInwardAuthorizationRequest(traceId, Branch);

            var profile = Profile(traceId);
            Assert.Equal(ftNo, profile.CbsAuthorizationTxNo);
            AssertStatus(TALLATORCbsProviderProxyEntityStatus.InwardAuthorizationPassed, profile);
            Assert.Single(Events(traceId), e => e.RequestType == (byte)T24CbsRequestType.InwardAuthorizationRequest);
            AssertLastEvent(traceId, T24CbsRequestType.InwardAuthorizationRequest, true, ftNo);
        }

        [Fact]
        public void QueryBalance_TriesEachPrefixInOrder_AndTheFirstAnsweredWins()
        {
            // "01" + account is unknown to the CBS, "02" + account is known.
            var response = new TALLATORCbsProviderProxy().QueryBalance("0012345678902", Branch);

            // Prefix "02" plus the 13-digit input gives the 15-digit account the CBS answered. It
            // shows that "01" was tried and not answered, and that the loop stopped at the first
            // answer.
            Assert.Equal("020012345678902", response.T24AccountNumber);
            Assert.Equal("Karim Enterprise", response.AccountHolderName);
            Assert.Equal("100000.00", response.AccountBalance);
        }
    }
}
