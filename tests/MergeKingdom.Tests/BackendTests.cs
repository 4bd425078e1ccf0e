/*
 * Checks that a game action sent through the backend module fails with an authentication error
 * before the first frame, and that after one frame it returns data. The data comes from a reply
 * file the test writes into a temp folder named by an environment variable.
 */
using System;
using System.IO;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.GameBackend;
using BrataRen.Framework.Services.GameBackend.GameAction;
using BrataRen.Framework.Services.User;
using BrataRen.MergeKingdom;
using GameSparks.Core;
using Xunit;

namespace MergeKingdom.Tests
{
    public class BackendTests
    {
        [Fact]
        public void GameActionFailsBeforeAuthenticationAndSucceedsAfterIt()
        {
            string replies = Path.Combine(Path.GetTempPath(), "mk-replies-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(replies);
            // The file name pairs handleGameAction with the getPlayerTeam action the request below
            // sends. Its scriptData.result.data object is what the last assert reads back as
            // response.Data.
            File.WriteAllText(Path.Combine(replies, "handleGameAction.getPlayerTeam.json"),
                "{\"scriptData\":{\"result\":{\"data\":{\"teamId\":\"red_dragons\"}}}}");
            Environment.SetEnvironmentVariable(GSService.REPLIES_VARIABLE, replies);

            var host = GameRun.Start("DraneDexMain");
            GS.Reset();
            ServiceLocator.Instance.AddService<IUserService>(new UserService());
            ServiceLocator.Instance.AddService<IGameBackendService>(new GameBackendService());

            string error = null;
            GSData data = null;
            var request = new GameActionRemoteRequest("getPlayerTeam", new GSRequestData());
            MergeKingdomServices.GetGBSActionModule().Do(request, response => data = response.Data, ex => error = ex.Message);
            Assert.Equal("You must authenticate to the backend service first", error);
            Assert.Null(data);
            Assert.False(MergeKingdomServices.GetGameBackendService().IsAuthenticated);

            host.Frame();
            Assert.True(MergeKingdomServices.GetGameBackendService().IsAuthenticated);

            // error still holds the first call's message, so it is cleared for Assert.Null to
            // judge only the second call. data is already null from the first assert.
            error = null;
            MergeKingdomServices.GetGBSActionModule().Do(request, response => data = response.Data, ex => error = ex.Message);
            host.Frame();
            Assert.Null(error);
            Assert.Equal("red_dragons", data.GetString("teamId"));
        }
    }
}
