/// <summary>
/// Two-valued result code: success is 0 and fail is 1.
/// </summary>
public enum SA_Result
{
    success = 0,
    fail = 1
}
