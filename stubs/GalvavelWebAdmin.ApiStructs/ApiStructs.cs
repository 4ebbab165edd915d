/*
 * Stand-in for the account server's request and response types, which are the server's own code
 * and can't be had. WebApiClient serializes a request, posts it and deserializes the answer into
 * the matching response; no caller reads a member of any of them, so they hold none.
 */
namespace GalvavelWebAdmin.ApiStructs
{
    public abstract class ReqResp { }

    public class RegisterUserReq : ReqResp { }
    public class RegisterUserResp : ReqResp { }
    public class RegisterUserVerifyReq : ReqResp { }
    public class RegisterUserVerifyResp : ReqResp { }
    public class RegisterUserSendVerificationReq : ReqResp { }
    public class RegisterUserSendVerificationResp : ReqResp { }
    public class GetUserReq : ReqResp { }
    public class GetUserResp : ReqResp { }
    public class CheckVersionReq : ReqResp { }
    public class CheckVersionResp : ReqResp { }
    public class ChangePasswordReq : ReqResp { }
    public class ChangePasswordResp : ReqResp { }
    public class RemoveUserPcLinkReq : ReqResp { }
    public class RemoveUserPcLinkResp : ReqResp { }
    public class LostPasswordReq : ReqResp { }
    public class LostPasswordResp : ReqResp { }
    public class LostPasswordSendVerificationReq : ReqResp { }
    public class LostPasswordSendVerificationResp : ReqResp { }
}
