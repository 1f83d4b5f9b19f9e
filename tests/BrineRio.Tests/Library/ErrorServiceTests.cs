/*
 * A stub error service is hosted on a random local port, and the IErrors contract is called over a
 * WCF BasicHttpBinding channel, once synchronously and once through Begin/End. The stub's
 * Submissions list must then hold both calls in order, with every argument received and a distinct
 * reference for each.
 */
using System;
using System.Linq;
using System.ServiceModel;
using BrineRio.ErrorService;
using Xunit;
using StubService = BrineRio.Stubs.ErrorService.ErrorService;

namespace BrineRio.Tests.Library
{
    public class ErrorServiceTests
    {
        [Fact]
        public void ErrorsAreSubmittedThroughTheContract()
        {
            // Random.Next(1000) returns 0 to 999, so the port falls between 9000 and 9999.
            int port = 9000 + new Random().Next(1000);
            var service = new StubService();
            // The using block disposes the host once the assertions have run.
            using (var host = StubService.Host(service, port))
            {
                var factory = new ChannelFactory<IErrors>(new BasicHttpBinding(), "http://127.0.0.1:" + port + "/errors");
                var client = factory.CreateChannel();
                var key = Guid.NewGuid();
                var error = new Error { LogID = Guid.NewGuid(), Message = "boom" };

                var first = client.SubmitHttpError("shop", key, error, new HttpInfo { Url = "http://shop/cart", PostData = "a=1", HTTPHeaders = "Host: shop" });
                // The Begin/End pair has to give the same kind of reference as the synchronous
                // call.
                var second = client.EndSubmitHttpError(client.BeginSubmitHttpError("shop", key, new Error { Message = "again" }, null, null, null));
                factory.Close();

                var kept = service.Submissions;
                // Submissions are kept in the order they arrived, each with the reference its call
                // returned.
                Assert.Equal(new[] { first, second }, kept.Select(s => s.Reference));
                Assert.NotEqual(first, second);
                Assert.Equal(("shop", key, error.LogID, "boom"), (kept[0].APIName, kept[0].APIKey, kept[0].Error.LogID, kept[0].Error.Message));
                Assert.Equal(("http://shop/cart", "a=1", "Host: shop"), (kept[0].HttpInfo.Url, kept[0].HttpInfo.PostData, kept[0].HttpInfo.HTTPHeaders));
                Assert.Equal("again", kept[1].Error.Message);
                // A call made without HttpInfo stores null there.
                Assert.Null(kept[1].HttpInfo);
            }
        }
    }
}
