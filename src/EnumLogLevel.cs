public enum EnumLogLevel
{
    NORMAL = 0,
    DATA_SENT = 1,
    DATA_RECEIVED = 2,
    MAIN_FUNCTION = 3,
    DEBUG = 4
}
