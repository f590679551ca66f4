/*
 * These tests drive the SDK's account requests (login, provider login, token refresh, account
 * link, country) against the server process that SdkTest's collection fixture starts. Each request
 * is followed by Run, which pumps frames until no coroutine is left or the launcher is told of a
 * failure. Results are caught in the request callbacks and compared with PlayerPrefs and with the
 * captured console Output. The server keeps identities in memory for the whole collection, so a
 * test must not count on a fresh account store.
 */
using System;
using UnityEngine;
using Xunit;

using platform;

namespace tests
{
    public class AccountTests : SdkTest
    {
        public AccountTests(PlatformServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// Casts the callback's data with as, so this returns null if the request fails or hands
        /// back another type. The request only completes inside Run, which is why the result is
        /// read after it.
        /// </summary>
        RequestPlatformToken.response_data Login(PROVIDER provider, string token)
        {
            RequestPlatformToken.response_data login = null;
            new RequestPlatformToken(provider, token, "KR", (code, data) => login = data as RequestPlatformToken.response_data);
            Run();
            return login;
        }

        [Fact]
        public void CountryComesFromTheLaunchersServer()
        {
            object country = null;
            // The callback joins the code and the iso code, so "OK KR" means the request succeeded
            // and the country is the one set for app 1001 in the data file.
            new RequestPlatformCountry((code, isoCode) => country = code + " " + isoCode, null);
            Run();

            Assert.Equal("OK KR", country);
        }

        [Fact]
        public void LoginSavesTheTokensOfTheDeviceOrAccessTokensIdentity()
        {
            // A guest is keyed by the device uuid. The server strips the "guest:" prefix from the
            // account, so provider_identifier is the bare device id.
            RequestPlatformToken.response_data guest = Login(PROVIDER.GUEST, null);
            Assert.Equal(SystemInfo.deviceUniqueIdentifier, guest.provider_identifier);

            // Facebook accounts are keyed by their access token, so "fb-login" is a new account
            // key. It gets an identity of its own, and the tokens saved are those of this latest
            // login.
            RequestPlatformToken.response_data facebook = Login(PROVIDER.FACEBOOK, "fb-login");
            Assert.Equal("fb-login", facebook.provider_identifier);
            Assert.NotEqual(guest.identity_id, facebook.identity_id);
            Assert.Equal(facebook.access_token, PlayerPrefs.GetString(Platform.TOKEN));
            Assert.Equal(facebook.refresh_token, PlayerPrefs.GetString(Platform.REFRESH_TOKEN));
        }

        [Fact]
        public void ProviderLoginHandsTheTokensBackWithoutSavingThem()
        {
            RequestPlatformToken.response_data guest = Login(PROVIDER.GUEST, null);

            RequestPlatformToken.response_data provider = null;
            new RequestPlatformTokenProvider(PROVIDER.KAKAO, "kakao-login", "KR", (code, data) => provider = data as RequestPlatformToken.response_data);
            Run();

            Assert.Equal("kakao-login", provider.provider_identifier);
            Assert.False(string.IsNullOrEmpty(provider.access_token));
            // The provider login made new tokens for another identity, yet the saved access token
            // is still the guest's.
            Assert.Equal(guest.access_token, PlayerPrefs.GetString(Platform.TOKEN));
        }

        [Fact]
        public void RefreshSavesTheNewTokens()
        {
            RequestPlatformToken.response_data guest = Login(PROVIDER.GUEST, null);

            RequestPlatformReToken.response_data refreshed = null;
            new RequestPlatformReToken(guest.identity_id, (code, data) => refreshed = data as RequestPlatformReToken.response_data);
            Run();

            // A refresh replaces both random tokens, so the returned refresh token differs from
            // the one issued at login.
            Assert.NotEqual(guest.refresh_token, refreshed.refresh_token);
            Assert.Equal(refreshed.access_token, PlayerPrefs.GetString(Platform.TOKEN));
            Assert.Equal(refreshed.refresh_token, PlayerPrefs.GetString(Platform.REFRESH_TOKEN));
        }

        [Fact]
        public void RefreshWithAStaleRefreshTokenIsRefused()
        {
            RequestPlatformToken.response_data guest = Login(PROVIDER.GUEST, null);
            // Logging the same device in again finds the same identity and issues new tokens.
            // Putting the first refresh token back into PlayerPrefs therefore makes it stale, and
            // the server answers -100.
            Login(PROVIDER.GUEST, null);
            PlayerPrefs.SetString(Platform.REFRESH_TOKEN, guest.refresh_token);

            new RequestPlatformReToken(guest.identity_id, (code, data) => Assert.Fail("refreshed"));
            Run();

            Assert.Contains("network failure: ResponseTokenError (-100)", Output);
        }

        [Fact]
        public void LinkReachesTheCallbackAndAnAccountOfAnotherIdentityGivesMinus110()
        {
            // A fresh Guid keeps this Facebook account unowned, even though the server's accounts
            // outlive single tests.
            string token = Guid.NewGuid().ToString();
            // This request has no callback and no Run of its own; it runs in Login's Run and gives
            // the Facebook account to a new identity. Provider logins don't save tokens, so the
            // guest's saved token is the one the link sends.
            new RequestPlatformTokenProvider(PROVIDER.FACEBOOK, token, "KR", null);
            RequestPlatformToken.response_data guest = Login(PROVIDER.GUEST, null);

            string linked = null;
            // The Kakao account is new, so the server links it to the guest. The callback gets
            // "OK" and the data as a JSON string.
            new RequestPlatformLink(PROVIDER.KAKAO, "kakao-" + token, (code, data) => linked = code + " " + data);
            Run();
            // The Facebook account is owned by the other identity, so the server returns -110. The
            // callback gets ResponseTokenForLinkError with null data.
            new RequestPlatformLink(PROVIDER.FACEBOOK, token, (code, data) => linked += "; " + code + " " + (data ?? "null"));
            Run();

            Assert.Equal("OK {\"identity_id\":\"" + guest.identity_id + "\",\"provider\":\"kakao\",\"provider_identifier\":\"kakao-" + token + "\"}; ResponseTokenForLinkError null", linked);
        }

        [Fact]
        public void ServerErrorCodeReachesTheLauncherWithItsMessage()
        {
            // App "9999" has no entry in the data file, so the server returns code -10 with
            // "unknown app 9999" as its message.
            Platform.Init("9999", "1.0.0", launcher, true);
            Run(Platform.GetLuncher(null));

            Assert.Contains("network failure: BadRequest (-10) unknown app 9999", Output);
        }

        [Fact]
        public void NoAnswerReachesTheFailbackElseTheLauncher()
        {
            // Port 1 on the loopback is expected to give no answer. SdkTest's constructor sets the
            // server address again for the next test.
            Environment.SetEnvironmentVariable("WEB_REQUEST_SERVER", "http://127.0.0.1:1");
            bool failback = false;
            new RequestPlatformCountry((code, isoCode) => Assert.Fail("answered"), () => failback = true);
            Run();
            Assert.True(failback);
            // The failback took the failure, so the launcher was not told of it.
            Assert.False(launcher.failed);

            // Without a failback, the failure reaches the launcher with code -1 and an empty
            // message.
            Run(Platform.GetLuncher(null));
            Assert.Contains("network failure: ERROR (-1) \n", Output);
        }
    }
}
