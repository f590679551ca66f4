/*
 * Declares three enums naming login providers, service regions and server environments; PROVIDER
 * ends with a MAX entry.
 */
namespace platform {
    public enum PROVIDER
    {
        NONE,
        GUEST,
        KAKAO,
        FACEBOOK,
        GOOGLEPLUS,
        GAMECENTER,
        MAX,
    }

    public enum REGION
    {
        KOREA,
        GLOBAL,
        ASIA,
        ETC,
    }

    public enum SERVER_TYPE
    {
        DEV,
        ALPHA,
        LIVE,
    }
}
