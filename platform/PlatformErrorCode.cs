/*
 * Defines the reply envelopes and the platform error codes, and routes errors the server reports.
 * ManagerWebRequest first reads code through response_base. When the code is non-zero, it parses
 * the body again as response_error and hands it to Proc.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace platform
{
    [Serializable]
    class response_base
    {
        public int code;
    }


    [Serializable]
    class response_error
    {
        public int code;
        public string message = "";
    }


    public static class PlatformErrorCode
    {
        public enum CODE
        {
            OK = 0, // Error has left as ambiguous, has placed -1000~
            ERROR = -1,
            AuthenticateFailure = -2,
            Inspection = -3,
            BadRequest = -10,
            BadRequestInMiddleware = -11,
            ExceptionError = -20,
            ExceptionErrorInMiddleware = -21,

            ///<summary>토근 발행 실패 등.</summary>
            ResponseTokenError = -100,

            ///<summary>서버에서 오류 발생. 발급 실패 등</summary>
            ResponseTokenExceptionError = -101,

            ResponseTokenForLinkError = -110,   // 연동 발행 실패
            ResponseTokenorLinkExceptionError = -111,  // 서버에서 발생

            /// <summary>에러 정보 없음. ##-126에서 변경됨.</summary>
            VerifyGuestError = -121,

            FacebookError = -1000,
            FacebookInnerError = -1001,
            FacebookSettingMismatchError = -1002,
            FacebookProviderExceptionError = -1003,

            GooglePlusError = -2000,
            GooglePlusInnerError = -2001,
            GooglePlusSettingMismatchError = -2002,
            GooglePlusProviderExceptionError = -2003,


            GameCenterError = -3000,
            GameCenterInnerError = -3001,
            GameCenterMismatchError = -3002,
            GameCenterProviderExceptionError = -3003,


            GuestError = -4000,
            GuestInnerError = -4001,
            GuestMismatchError = -4002,
            GuestProviderExceptionError = -4003,
        }

        /// <summary>
        /// Casts the server's integer to CODE; a value without a named member still converts and is
        /// logged as its number. Only ResponseTokenForLinkError goes back to the request, through
        /// CompleteCallback with a null payload. Every other code goes to the game's
        /// callBackNetworkFail with the server message, and the request's own callback is not
        /// called.
        /// </summary>
        internal static IEnumerator Proc(RequestPlatform data, response_error res)
        {
            CODE code = (CODE)res.code;

            Log.Print(Platform.useDebug, "Platform error:{0}", code.ToString());

            if (code == CODE.ResponseTokenForLinkError)   // 연동해야함
            {
                data.CompleteCallback(code, null);
            }
            else
            {
                Platform.Instance().launcherFunction.callBackNetworkFail(code, res.message);
            }

            yield return null;
        }
    }
}
