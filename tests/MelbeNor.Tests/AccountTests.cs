using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using GalvavelWebAdmin.ApiStructs;
using MelbeNor.Logic.Models;
using Xunit;

namespace MelbeNor.Tests
{
    /// <summary>
    /// Runs against the account service stand-in that build-and-test.sh starts at the address in
    /// App.config.
    /// </summary>
    public class AccountTests
    {
        [Fact]
        public async Task OperationThroughTheStandInReturnsItsResponse()
        {
            Assert.IsType<GetUserResp>(await new WebApiClient().getUser(new GetUserReq()));
        }

        [Fact]
        public async Task UnansweredEndpointAndServiceThatIsNotRunningGiveNoResponse()
        {
            Assert.Equal("", await new WebApiClient().sendRequest(new GetUserReq(), "NoSuchEndpoint"));

            // Port 0 lets the system pick a free port, and stopping at once leaves nothing
            // listening there.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            WebApiClient client = new WebApiClient();
            // The private baseUrl field is set by reflection to point this client at that unused
            // port.
            typeof(WebApiClient).GetField("baseUrl", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(client, "http://127.0.0.1:" + port + "/ClientApi/");
            Assert.Null(await client.getUser(new GetUserReq()));
        }
    }
}
