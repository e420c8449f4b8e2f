namespace Renlerio.MPC.Common.Integration.NetSuite
{
    /// <summary>
    /// NetSuite API versions; a member's text after its prefix gives the version number, for
    /// example v2016_2 is 2016.2.
    /// </summary>
    public enum NsVersion
    {
        Ns2012_2,
        Ns2013_1,
        v2014_2,
        v2016_2,
        v2019_1,
        v2019_2
    }
}
