/// <summary>
/// Socket request kinds, implicitly 0 to 2, so inserting a member shifts the numbers after it.
/// </summary>
public enum EnumSocketRequestType
{
    STC_SEND_KEY_AND_USERNAME,
    CTS_SEND_TRY_LOGIN_INFO,

    STC_LOGIN_SUCCESS_SEND_INFO,

}
