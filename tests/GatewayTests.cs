using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using TORDALOR.Gateway;
using TORDALOR.Gateway.Client;
using TORDALOR.Gateway.Models;
using TORDALOR.Gateway.Models.Bankcard;
using TORDALOR.Security.Cryptography;
using Xunit;

namespace TORDALOR.Tests
{
    public class GatewayTests
    {
        [Fact]
        public async Task InsertIsSignedAndAnswersTheNewReference()
        {
            using (var server = new Loopback())
            {
                // The body the server sends back; InsertTransaction must return its Reference
                // value.
                server.Reply = "{\"Reference\":\"REF-1\"}";
                var gateway = new GatewayService(server.Url, "client-1", "client-key");

                var reference = await gateway.ExternalTransactions.InsertTransaction("token-1", new ExternalTransaction { OrderNumber = "INV1" });

                Assert.Equal("REF-1", reference);
                // The expected URL is the server base with any trailing slash removed, so the
                // client must join the base and the route with exactly one slash.
                var url = server.Url.TrimEnd('/') + "/Bankcard/Transactions/External";
                Assert.Equal(url, server.LastUrl);
                Assert.Equal("Bearer client-1:token-1", server.LastHeaders["Authorization"]);
                // The signature is HMAC-SHA256 over method, full URL, the Nonce header, the token
                // and the exact body text, concatenated in that order and keyed with the client
                // key. It is recomputed from what the server actually received, so changing a
                // part, the order or the body text after signing breaks this assert.
                var hmac = ("POST" + url + server.LastHeaders["Nonce"] + "token-1" + server.LastBody).CreateHMAC("client-key", HashType.SHA256);
                Assert.Equal(hmac, server.LastHeaders["HMAC"]);
            }
        }

        /// <summary>
        /// Case one: a JSON body with errorCode and errorDescription is parsed into Error. Case
        /// two: a non-JSON body leaves Error null and becomes the message as it is. Case three:
        /// JSON with errorCode alone is not taken as an error object, so Error?.Code is null and
        /// the raw body is the message.
        /// </summary>
        [Theory]
        [InlineData(404, "{\"errorCode\":\"NotFound\",\"errorDescription\":\"no such reference\"}", "NotFound", null)]
        [InlineData(400, "<!DOCTYPE html><p>bad</p>", null, "<!DOCTYPE html><p>bad</p>")]
        [InlineData(500, "{\"errorCode\":\"Boom\"}", null, "{\"errorCode\":\"Boom\"}")]
        public async Task ErrorReplyBecomesGatewayException(int status, string reply, string code, string message)
        {
            using (var server = new Loopback())
            {
                server.Status = status;
                server.Reply = reply;
                // Whatever the body, the exception must carry this session id back as SessionId.
                server.SessionId = "SID-7";
                var gateway = new GatewayService(server.Url, "client-1", "client-key");

                var ex = await Assert.ThrowsAsync<GatewayException>(() => gateway.ExternalTransactions.GetTerminalReference("token-1", "REF-1"));

                Assert.Equal((HttpStatusCode)status, ex.StatusCode);
                Assert.Equal("SID-7", ex.SessionId);
                Assert.Equal(code, ex.Error?.Code);
                // The message is checked only when the body was not parsed into an error.
                if (message != null) Assert.Equal(message, ex.Message);
            }
        }

        /// <summary>
        /// Passing true validates every property attribute, not just Required. TryValidateObject
        /// does not descend into nested objects, so only top-level members are checked.
        /// </summary>
        static List<ValidationResult> Validate(object model)
        {
            var results = new List<ValidationResult>();
            Validator.TryValidateObject(model, new ValidationContext(model), results, true);
            return results.Where(r => r != ValidationResult.Success).ToList();
        }

        [Fact]
        public void ModelValidationRules()
        {
            // The smallest transaction that passes: code, type, amounts with a total, and an order
            // number.
            var valid = new ExternalTransaction { TransactionCode = TransactionCode.Sale, TransactionType = TransactionType.Retail, Amounts = new ExternalTransactionAmount { Total = 1 }, OrderNumber = "INV-1" };
            Assert.Empty(Validate(valid));
            Assert.Contains(Validate(new ExternalTransaction()), r => r.MemberNames.Contains("Amounts"));
            Assert.Contains(Validate(new ExternalTransaction { Amounts = valid.Amounts }), r => r.MemberNames.Contains("TransactionCode"));
            Assert.Contains(Validate(new ExternalTransaction { Amounts = valid.Amounts }), r => r.MemberNames.Contains("TransactionType"));
            // TerminalReference is optional, yet a value with angle brackets fails validation.
            Assert.Contains(Validate(new ExternalTransaction { Amounts = valid.Amounts, TerminalReference = "<x>" }), r => r.MemberNames.Contains("TerminalReference"));

            var force = new BankcardProcessingRequest { TransactionCode = TransactionCode.Force, Retail = new RetailProcessingData() };
            // A Force without an authorization code is found by the text of the message, not by
            // member name.
            Assert.Contains(Validate(force), r => r.ErrorMessage.Contains("AuthorizationCode"));
            // A processing request rejects Void as its code. A Sale without processing data is
            // reported under ProcessingData, and a refund request rejects Sale as its code.
            Assert.Contains(Validate(new BankcardProcessingRequest { TransactionCode = TransactionCode.Void, Retail = new RetailProcessingData() }), r => r.MemberNames.Contains("TransactionCode"));
            Assert.Contains(Validate(new BankcardProcessingRequest { TransactionCode = TransactionCode.Sale }), r => r.MemberNames.Contains("ProcessingData"));
            Assert.Contains(Validate(new BankcardRefundRequest { TransactionCode = TransactionCode.Sale, Amount = 1 }), r => r.MemberNames.Contains("TransactionCode"));
            // The JSON name "prev" must map to Previous.
            Assert.Equal("p1", Newtonsoft.Json.JsonConvert.DeserializeObject<PagedCollectionResponse<int>>("{\"prev\":\"p1\"}").Previous);
        }

        [Fact]
        public async Task CaptureUpdateIsSentAsCapture()
        {
            using (var server = new Loopback())
            {
                var gateway = new GatewayService(server.Url, "client-1", "client-key");

                // The update sets no transaction code. UpdateAsCapture must send it as a PATCH
                // with TransactionCode set to Capture in the body.
                await gateway.ExternalTransactions.UpdateAsCapture("token-1", "REF-1", new ExternalTransactionUpdateRequest { Amounts = new ExternalTransactionAmount { Total = 5 } });

                Assert.Equal("PATCH", server.LastMethod);
                Assert.Equal(TransactionCode.Capture, Newtonsoft.Json.JsonConvert.DeserializeObject<ExternalTransactionUpdateRequest>(server.LastBody).TransactionCode);
            }
        }
    }
}
