namespace IXVEVO.PDUObjects.CSI
{
    /// <summary>
    /// Gives an install engine its PDUs; the engines call none of its members.
    /// </summary>
    public interface IPDUProvider
    {
    }
}
