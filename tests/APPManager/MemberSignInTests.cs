using System.Collections.Generic;
using System.Threading;
using APPManager;
using I4Framework;
using TCMemberLoginAPILib;
using Xunit;

namespace Tests.APPManager
{
    /// <summary>
    /// The member sign-in as the login window sends it (the member ID and the MD5 of the typed
    /// password, login type 0): the member client answers with the login command message and the
    /// signed-in status in the codes MainContent's login-success path tests (its handlers are WPF
    /// members, which don't run here).
    /// </summary>
    public class MemberSignInTests
    {
        [Fact]
        public void AnyMemberIdAndPasswordSignInWithTheCodesOfTheLoginSuccessPath()
        {
            var api = new MemberLoginAPI();
            var messages = new List<(int, int, string)>();
            var statuses = new List<(string, int)>();
            var answered = new ManualResetEventSlim();
            api.OnCommandMsg += (type, code, text) => messages.Add((type, code, text));
            api.OnMemberStatus += (id, status) => { statuses.Add((id, status)); answered.Set(); };

            Assert.True(api.Login("member7", Common.CreateMD5Hash("any password"), 0, false, false) >= 0);

            Assert.True(answered.Wait(5000));
            Assert.Equal(new[] { (Define.COMMAND_MSGTYPE_LOGIN, Define.COMMAND_MSGCODE_LOGIN_SUCCESS, "member7") }, messages);
            Assert.Equal(new[] { ("member7", 1) }, statuses);
        }
    }
}
