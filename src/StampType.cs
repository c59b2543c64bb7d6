/// <summary>
/// A pass's verdict: not yet stamped, approved or denied.
/// </summary>
public enum StampType
{
    None,
    Approved,
    Denied
}
