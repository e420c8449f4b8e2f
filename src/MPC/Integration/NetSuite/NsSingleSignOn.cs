namespace Renlerio.MPC.Common.Integration.NetSuite
{
    /// <summary>
    /// The OAuth single sign-on values of a NetSuite credential. This library only carries it to
    /// the service proxy and reads none of its values.
    /// </summary>
    public class NsSingleSignOn
    {
    }
}
