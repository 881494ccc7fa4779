/*
 * DSEResult uses -1 for Error and 0 for Successful; credential kinds number from 0 in order.
 */
namespace Ralleria.VOCALOID.DSE
{
    /// <summary>
    /// DSE接続キーの種類
    /// </summary>
    public enum DSECredentialType
    {
        Server,

        Activation,

        GA,

        GASandbox
    }
    public enum DSEResult
    {
        Error = -1,
        Successful = 0
    };
}
